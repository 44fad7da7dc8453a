/*
 * Shared base for the speech test settings: start-up level, output and signal, masking lock,
 * weighted scoring and auto-play. Each value lives in a protected field that subclasses can
 * re-default in their constructors. Setters go through SetProperty, and a change of default output
 * also refreshes whether the BC option can be edited, turning it on for a BC output. The
 * attributes on each property drive how a settings view groups, labels and limits it.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

using Newtonsoft.Json;

using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Aud.Speech
{
    [JsonObject]
    public class BaseSpeechSettings : Settings
    {
        /// <summary>
        /// These fields are protected so subclasses can change start values:
        /// WordRecognitionSettings sets the level to 60, and SpeechRecognitionSettings turns
        /// auto-play off.
        /// </summary>
        protected bool m_useWeightedScoring;
        protected int m_defaultLevel = 30;
        protected OutputType m_defaultOutputType;
        protected bool m_allowDefaultBcOutput;
        protected SignalType m_defaultSignal = SignalType.WinKsprak;
        protected bool m_autoPlayNextWord = true;
        protected bool m_autoLockMaskingLevel;

        [Group("StartUp_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(0, 80, 5)]
        [Label("DefaultLevel_Desc")]
        public int DefaultLevel
        {
            get { return m_defaultLevel; }
            set { SetProperty(value, ref m_defaultLevel); }
        }

        [Group("StartUp_Group")]
        [Label("DefaultOutput_Desc")]
        [AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", "TransducerOutputsWithUndefined")]
        [AvailableValueNames("SameAsTone_Desc")]
        public OutputType DefaultOutputType
        {
            get { return m_defaultOutputType; }
            set
            {
                // The side effects run only when SetProperty reports a change. The enabled state
                // is re-announced first, and then a BC output switches AllowDefaultBcOutput on, so
                // the option reads true while it is locked.
                if (SetProperty(value, ref m_defaultOutputType))
                {
                    OnPropertyChanged(nameof(IsAllowDefaultBcOutputEnabled));
                    if (m_defaultOutputType.IsBC())
                        AllowDefaultBcOutput = true;
                }
            }
        }

        [JsonIgnore]
        [DoNotShow]
        public bool IsAllowDefaultBcOutputEnabled
        {
            // False for a BC output, so the AllowDefaultBcOutput option is locked while
            // DefaultOutputType is BC.
            get { return !DefaultOutputType.IsBC(); }
        }

        [Group("StartUp_Group")]
        [Label("AllowDefaultBcOutput_Desc")]
        [EnabledBinding(nameof(IsAllowDefaultBcOutputEnabled))]
        public bool AllowDefaultBcOutput
        {
            get { return m_allowDefaultBcOutput; }
            set { SetProperty(value, ref m_allowDefaultBcOutput); }
        }

        [Group("StartUp_Group")]
        [Label("DefaultInput_Desc")]
        [AvailableValues(SignalType.Signal, SignalType.WinKsprak, SignalType.Cd)]
        [ExcludedValues(nameof(ExcludedSignals))]
        public SignalType DefaultSignal
        {
            get { return m_defaultSignal; }
            set { SetProperty(value, ref m_defaultSignal); }
        }

        [Group("Signal_Group")]
        [Label("AutoLockMaskingLevel")]
        public bool AutoLockMaskingLevel
        {
            get { return m_autoLockMaskingLevel; }
            set { SetProperty(value, ref m_autoLockMaskingLevel); }
        }  
        
        [DoNotShow]
        [JsonIgnore]
        public IList<SignalType> ExcludedSignals
        {
            get
            {
                // Returns a list with Cd only when the hardware manager resolves and reports no
                // CD-ROM. If no manager resolves, ?. gives null rather than false; that case, like
                // an available drive, returns null.
                if (SuiteProps.Resolve<Interfaces.Hardware.IHardwareManager>()?.IsCdRomAvailable == false)
                    return new List<SignalType>() { SignalType.Cd };
                return null;
            }
        }

        [Group("Scoring_Group")]
        [Label("UseWeightedScoring_Desc")]
        [AccessLevel(AccessLevel.User, false)]
        public bool UseWeightedScoring
        {
            get { return m_useWeightedScoring; }
            set { SetProperty(value, ref m_useWeightedScoring); }
        }

        [Group("AutoPlay_Group")]
        [Label("AutoPlayNextWord_Desc")]
        public bool AutoPlayNextWord
        {
            get { return m_autoPlayNextWord; }
            set { SetProperty(value, ref m_autoPlayNextWord); }
        }
    }
}
