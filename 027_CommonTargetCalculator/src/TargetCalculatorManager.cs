/*
 * Keeps the prescription name chosen for each of four fitting categories (REIG, REAR, LSM and
 * coupler), and holds external calculators registered by name. It turns a name into a prescription
 * type and a target calculator. Names start from the fitting settings. Changing a name through its
 * property writes the matching type back to the settings and logs telemetry, and a settings change
 * replaces the name when it no longer maps to the stored type. GetFittingPrescriptionType resolves
 * names for selection, saving and calculator creation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Common.TargetCalculator
{
    public class TargetCalculatorManager : PropertyChangeHelper
    {
        /// <summary>
        /// Built once from the localized text of every enum value, so GetFittingPrescriptionType
        /// accepts display names as well as enum names.
        /// </summary>
        private static readonly Dictionary<FittingPrescriptionType, string> m_typeMap = Enum.GetValues(typeof(FittingPrescriptionType))
            .Cast<FittingPrescriptionType>()
            .Select(t => new KeyValuePair<FittingPrescriptionType, string>(t, t.ToLocalString()))
            .ToDictionary(x => x.Key, x => x.Value);
        /// <summary>
        /// When a name is resolved, a registered entry here wins over any enum name or localized
        /// text.
        /// </summary>
        private readonly Dictionary<string, IExternalTargetCalculator> m_externalCalculators = new Dictionary<string, IExternalTargetCalculator>();

        private string m_reigPrescription;
        private string m_rearPrescription;
        private string m_lsmPrescription;
        private string m_couplerPrescription;

        public static TargetCalculatorManager Current { get; private set; }

        public FittingSettings FittingSettings { get; }

        public TargetCalculatorManager()
        {
            // Each new instance overwrites the static Current.
            Current = this;
            SeldavexServiceProvider.Register<TargetCalculatorManager>(this);

            FittingSettings = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<FittingSettings>();

            // The fields are set directly, not through the properties, so start-up neither writes
            // back to the settings nor logs a Changed event.
            m_reigPrescription = FittingSettings.ReigFittingPrescriptionType.ToLocalString();
            m_rearPrescription = FittingSettings.RearFittingPrescriptionType.ToLocalString();
            m_lsmPrescription = FittingSettings.LsmFittingPrescriptionType.ToLocalString();
            m_couplerPrescription = FittingSettings.CouplerFittingPrescriptionType.ToLocalString();
            // Subscribed after the four names are filled, so the handler compares against
            // initialized values.
            FittingSettings.PropertyChanged += OnFittingSettingsPropertyChanged;

            TelemetryControl?.Event("Target", "Set", new List<(string Key, object Value)>{
                ("REIG", m_reigPrescription), ("REAR",m_rearPrescription), ("LSM", m_lsmPrescription), ("HIT", m_couplerPrescription)
            });
        }

        public IList<string> GetPrescriptions(TestId testId)
        {
            // External names come first, then localized built-in types. A null type list from
            // GetPrescriptionTypes adds nothing.
            var result = m_externalCalculators.Where(c => c.Value.SupportedTests.Contains(testId)).Select(c => c.Key);

            var internalTypes = testId.GetPrescriptionTypes(false);
            var conc = result.Concat(internalTypes?.Select(t => EnumLocalizationConverter.Convert(t, null)) ?? Enumerable.Empty<string>());
            return conc.ToList();
        }

        /// <summary>
        /// 根据校准计划名称，获得目标曲线计算器
        /// </summary>
        /// <param name="name">校准计划名称</param>
        /// <returns>目标曲线计算器。
        /// 如果目标曲线计算器是由第3方组件提供的，为ITargetCalculator；
        /// 否则，是包含在当前组件中的特征曲线计算器，为TargetCalculator；
        /// 如果校准计划名为"Unknown"或无法识别, 返回null.
        /// </returns>
        public ITargetCalculator CreateCalculator(string name)
        {
            var prescriptionType = GetFittingPrescriptionType(name);
            if (prescriptionType == FittingPrescriptionType.None)
                return null;

            // A registered name is used only when its resolved type is custom; otherwise the
            // built-in calculator for that type is created. A null registration yields null.
            if (prescriptionType.IsCustom() && m_externalCalculators.TryGetValue(name, out var c))
                return c?.Calculator;

            return CreateTargetCalculator(prescriptionType);
        }

        public ITargetCalculator CreateCalculator(TestId testId)
        {
            // A test in none of the four categories gives a null name, which resolves to None and
            // so to a null calculator.
            return CreateCalculator(GetSelectedPrescription(testId));
        }

        public FittingPrescriptionType GetFittingPrescriptionType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return FittingPrescriptionType.None;
            // A registered name returns its calculator's FittingType even if it also spells an
            // enum name.
            if (m_externalCalculators.TryGetValue(name, out var c))
                return c.FittingType;
            // If neither the exact enum parse nor a case-insensitive match on localized text
            // succeeds, FirstOrDefault yields the default pair, so the result is the enum's
            // default value.
            if (!Enum.TryParse(name, out FittingPrescriptionType type))
                type = m_typeMap.FirstOrDefault(m => m.Value.Equals(name, StringComparison.OrdinalIgnoreCase)).Key;
            return type;
        }

        private void SaveSetting(TestId testId, string name)
        {
            // Only a name that resolves to something other than None is saved, but the telemetry
            // event is logged for every change.
            var type = GetFittingPrescriptionType(name);
            if (type != FittingPrescriptionType.None)
            {
                FittingSettings.SetPrescriptionType(testId, type);
            }
            TelemetryControl?.Event("Target", "Changed", new List<(string Key, object Value)> { ("TestId", testId), ("Rule", name) });
        }

        public string ReigPrescription
        {
            get => m_reigPrescription;
            set
            {
                // Saving happens only when SetProperty reports true. If the settings raise a
                // change for that write, the handler finds that the name already maps to the type
                // and leaves it alone, so the two do not loop.
                if (SetProperty(value, ref m_reigPrescription))
                {
                    SaveSetting(TestId.REIG, m_reigPrescription);
                }
            }
        }

        public string RearPrescription
        {
            get => m_rearPrescription;
            set
            {
                if (SetProperty(value, ref m_rearPrescription))
                {
                    SaveSetting(TestId.REAR, m_rearPrescription);
                }
            }
        }

        public string LsmPrescription
        {
            get => m_lsmPrescription;
            set
            {
                if (SetProperty(value, ref m_lsmPrescription))
                {
                    SaveSetting(TestId.LiveSpeechMap, m_lsmPrescription);
                }
            }
        }
        public string CouplerPrescription
        {
            get => m_couplerPrescription;
            set
            {
                if (SetProperty(value, ref m_couplerPrescription))
                {
                    SaveSetting(TestId.HitFitting, m_couplerPrescription);
                }
            }
        }

        public string GetSelectedPrescription(TestId testId)
        {
            // Checks run in this order, so a test that matches several categories reads the first
            // one.
            if (testId.IsFittingREIG())
                return ReigPrescription;
            if (testId.IsFittingREAR())
                return RearPrescription;
            if (testId.IsFittingLSM())
                return LsmPrescription;
            if (testId.IsFittingCoupler())
                return CouplerPrescription;
            return null;
        }

        public bool SelectPrescription(TestId testId, string name)
        {
            // The first matching category decides. An equal name there returns false without
            // checking later categories, and true means the setter ran and passed the name to
            // SaveSetting.
            if (testId.IsFittingREIG())
            {
                if (!Equals(ReigPrescription, name))
                {
                    ReigPrescription = name;
                    return true;
                }
            }
            else
            {
                if (testId.IsFittingREAR())
                {
                    if (!Equals(RearPrescription, name))
                    {
                        RearPrescription = name;
                        return true;
                    }
                }
                else
                {
                    if (testId.IsFittingLSM())
                    {
                        if (!Equals(LsmPrescription, name))
                        {
                            LsmPrescription = name;
                            return true;
                        }
                    }
                    else
                    {
                        if (testId.IsFittingCoupler())
                        {
                            if (!Equals(CouplerPrescription, name))
                            {
                                CouplerPrescription = name;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public FittingPrescriptionType GetSelectedPrescriptionType(TestId testId)
        {
            return GetFittingPrescriptionType(GetSelectedPrescription(testId));
        }

        public void AddCustomCalculator(string name, IExternalTargetCalculator externalCalculator)
        {
            // An existing registration under the same name is replaced.
            m_externalCalculators[name] = externalCalculator;
            TelemetryControl?.Event("Target", "ExternalRegistered", new List<(string Key, object Value)> { ("Rule", name) });
        }

        public bool RemoveCustomCalculator(string name)
        {
            // Selected names are not touched, so a removed name that is still selected now
            // resolves through the enum and localized lookups.
            return m_externalCalculators.Remove(name);
        }

        /// <summary>
        /// The name is taken from the settings only when it names another type, so that an external
        /// prescription, stored under its type, keeps its own name selected.
        /// </summary>
        private void OnFittingSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property names not listed here are ignored.
            switch (args.PropertyName)
            {
                case nameof(Common.Config.TestSettings.Rem.Fitting.FittingSettings.ReigFittingPrescriptionType):
                    if (GetFittingPrescriptionType(ReigPrescription) != FittingSettings.ReigFittingPrescriptionType)
                        ReigPrescription = FittingSettings.ReigFittingPrescriptionType.ToLocalString();
                    break;
                case nameof(Common.Config.TestSettings.Rem.Fitting.FittingSettings.RearFittingPrescriptionType):
                    if (GetFittingPrescriptionType(RearPrescription) != FittingSettings.RearFittingPrescriptionType)
                        RearPrescription = FittingSettings.RearFittingPrescriptionType.ToLocalString();
                    break;
                case nameof(Common.Config.TestSettings.Rem.Fitting.FittingSettings.LsmFittingPrescriptionType):
                    if (GetFittingPrescriptionType(LsmPrescription) != FittingSettings.LsmFittingPrescriptionType)
                        LsmPrescription = FittingSettings.LsmFittingPrescriptionType.ToLocalString();
                    break;
                case nameof(Common.Config.TestSettings.Rem.Fitting.FittingSettings.CouplerFittingPrescriptionType):
                    if (GetFittingPrescriptionType(CouplerPrescription) != FittingSettings.CouplerFittingPrescriptionType)
                        CouplerPrescription = FittingSettings.CouplerFittingPrescriptionType.ToLocalString();
                    break;
            }
        }

        /// <summary>
        /// Types with no built-in calculator give null; any type not listed throws. A static type
        /// takes the calculator of its formula.
        /// </summary>
        public static ITargetCalculator CreateTargetCalculator(FittingPrescriptionType prescriptionType)
        {
            // Each call builds a fresh calculator, so callers do not share instances.
            return prescriptionType switch
            {
                FittingPrescriptionType.Dsl or FittingPrescriptionType.DslAdultStatic or FittingPrescriptionType.DslChildStatic => new DslTargetCalculator(),
                FittingPrescriptionType.NalNl1 or FittingPrescriptionType.NalNl1Static => new NalNl1TargetCalculator(),
                FittingPrescriptionType.NalNl2 or FittingPrescriptionType.NalNl2Static => new NalNl2TargetCalculator(),
                FittingPrescriptionType.NalNl3 or FittingPrescriptionType.NalNl3Static => new NalNl3TargetCalculator(),
                FittingPrescriptionType.NalRp => new NalRpTargetCalculator(),
                FittingPrescriptionType.NalR => new NalRTargetCalculator(),
                FittingPrescriptionType.Pogo1 => new Pogo1TargetCalculator(),
                FittingPrescriptionType.Pogo2 => new Pogo2TargetCalculator(),
                FittingPrescriptionType.Berger => new BergerTargetCalculator(),
                FittingPrescriptionType.HalfGain => new HalfGainTargetCalculator(),
                FittingPrescriptionType.ThirdGain => new ThirdGainTargetCalculator(),
                FittingPrescriptionType.None or FittingPrescriptionType.CustomStatic or FittingPrescriptionType.CustomDynamic
                    or FittingPrescriptionType.MSS or FittingPrescriptionType.MdAdultStatic or FittingPrescriptionType.MdChildStatic => null,
                _ => throw new ArgumentOutOfRangeException($"Invalid FittingPrescriptionType: {prescriptionType}"),
            };
        }

        /// <summary>
        /// Resolved on every access; each use goes through ?., so telemetry is skipped when nothing
        /// is resolved.
        /// </summary>
        private ITelemetryControl TelemetryControl => SeldavexServiceProvider.ResolveOrDefault<ITelemetryControl>();
    }
}
