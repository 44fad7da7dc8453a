/*
 * Wraps a native DSL m[i/o] instance held as a raw pointer, along with the audiogram, UCL, REUG,
 * RECD and speech spectrum point lists that feed it or come back from it. Many private helpers map
 * the application's enums for audio mode, curve type, client, hearing aid style, environment,
 * binaural use, signal, vent, circuit, transducer and RECD type onto the native enums, falling
 * back to a default for unlisted values. Each input setter stores its value and raises
 * m_settingsChanged. Some getters, and GetTargetCurve, call UpdateAssessment before reading
 * results. The native instance can be created on demand by EnsureDSLMioIntance and is released
 * through DisposeDSLmio by SetClient, Destroy and Dispose.
 */
namespace Common.Fitting
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.ExceptionServices;
    using Common.Interfaces.Targets;
    using Common.Interfaces.Enums;
    using Common.Config.TestSettings.Rem.Fitting;
    using DSL;

    // *************************************************************************************************
    /// <summary>
    ///     DSL Wrapper
    /// </summary>
    /// *************************************************************************************************
    public unsafe partial class DslWrapper : IDisposable
    {
        /// <summary>
        ///     Indicates whether settings have been set after last prediction request
        /// </summary>
        private bool m_settingsChanged;

        /// <summary>
        ///     DSL mio
        /// </summary>
        private DSLmio* m_dslmio;

        private ITargetCalculator m_parent;

        /// <summary>
        /// Prescription settings. FixInputLevel, GetTargetCurve and GetPredictedRECDValues read
        /// nested settings from it, so it must be set by the two-argument constructor or
        /// PrescriptionSetting before they run.
        /// </summary>
        private FittingSettings m_settings;

        /// <summary>
        /// The AC, UCL, BC, REUG and RECD lists are filled by their setters, each of which raises
        /// m_settingsChanged. The SPL and speech spectrum lists are returned by their getters as
        /// they stand.
        /// </summary>
        private IList<Common.Interfaces.Core.Common.GainPoint> m_acPoints;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_acPointsInSPL;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_uclPointsInSPL;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_bcPoints;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_uclPoints;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_reugPoints;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_recdPoints;
        /// <summary>
        /// Stored together with m_recdPoints by SetRECD.
        /// </summary>
        private IRecdParams m_recdParams;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_reddPoints;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_speechSpectrumValleys;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_speechSpectrumPeaks;
        private IList<Common.Interfaces.Core.Common.GainPoint> m_speechSpectrumAverage;
        /// <summary>
        /// Written only through ApplicationInstallPath.
        /// </summary>
        private string m_applicationPath;

        /// <summary>
        /// Starts with no native instance and with the changed flag raised, so the settings given
        /// here count as pending from the start.
        /// </summary>
        public DslWrapper(ITargetCalculator parent, FittingSettings settings)
        {
            m_parent                    = parent;
            m_settings                  = settings;
            m_settingsChanged           = true;
            m_dslmio                    = null;
        }

        /// <summary>
        /// Leaves m_settings unassigned, so PrescriptionSetting must be set before any member that
        /// reads the fitting settings, such as GetTargetCurve or GetPredictedRECDValues.
        /// </summary>
        public DslWrapper(ITargetCalculator parent)
        {
            m_parent                    = parent;
            m_settingsChanged           = true;
            m_dslmio                    = null;
        }
    }

    public unsafe partial class DslWrapper
    {
        /// <summary>
        /// Releases the native instance by way of DisposeDSLmio.
        /// </summary>
        private void Destroy()
        {
            DisposeDSLmio();
        }

        /// <summary>
        /// Frees the held instance in two steps, DestroyDSLmioIntance and then delete with size 16,
        /// and does nothing when no instance is held.
        /// </summary>
        private void DisposeDSLmio()
        {
            unsafe {
            if (m_dslmio != null)
            {
                var ptr = m_dslmio;
                if (ptr != null)
                {
                    DestroyDSLmioIntance(ptr);
                    delete(ptr, 16);
                }

                // Clearing the field stops a repeat call from releasing the same pointer twice,
                // and lets EnsureDSLMioIntance create a new instance later.
                m_dslmio = null;
            }
            }
        }

    }

    public unsafe partial class DslWrapper
    {
        /// <summary>
        /// Any mode other than SPL or Force, including unknown values, is treated as HL.
        /// </summary>
        private DataContainer.Units ConvertDataUnitsToDSLUnits(AudioMode units)
        {
            switch (units)
            {
                case AudioMode.SPL:
                    return DataContainer.Units.ACPressure;

                case AudioMode.Force:
                    return DataContainer.Units.Force;

                case AudioMode.HL:
                    return DataContainer.Units.HL;

                default:
                    return DataContainer.Units.HL;
            }
        }


        /// <summary>
        /// Npsp55 and Npsp45 share the 2004 average format, the three Speechmap levels share the
        /// 1996 Speechmap format, and both whistle types share ANSI average. Npsp65Above and any
        /// unlisted curve type give the 2004 simulated format.
        /// </summary>
        private Verification_Format GetDSLVerificationFormat(FittingCurveType curveType)
        {
            switch (curveType)
            {
                case FittingCurveType.Npsp65Above:
                    return Verification_Format.ANSI_2004_Simulated;

                case FittingCurveType.Npsp55:
                case FittingCurveType.Npsp45:
                    return Verification_Format.ANSI_2004_Average;

                case FittingCurveType.Speechmap50:
                case FittingCurveType.Speechmap55:
                case FittingCurveType.Speechmap60:
                    return Verification_Format.ANSI_1996_Speechmap;

                case FittingCurveType.Composite:
                    return Verification_Format.ANSI_Composite;

                case FittingCurveType.WhistleManual:
                    return Verification_Format.ANSI_Average;

                case FittingCurveType.WhistleAutomatic:
                    return Verification_Format.ANSI_Average;

                default:
                    return Verification_Format.ANSI_2004_Simulated;
            }
        }

        /// <summary>
        /// Only Pediatric maps to the under-18 client type; Adult and any unlisted value map to the
        /// adult range.
        /// </summary>
        private Client_Type GetDSLClientType(ClientType clientType)
        {
            switch(clientType)
            {
                case ClientType.Adult:
                    return Client_Type.A_300_550;

                case ClientType.Pediatric:
                    return Client_Type.C_lt_18;

                default:
                    return Client_Type.A_300_550;
            }
        }

        /// <summary>
        /// Checks run in this order and the first match wins. ITE maps to the ITC style and ITEFull
        /// to ITC_deep. ITC depends on depth: only Deep gives ITC_deep. Any type not listed here
        /// other than BODY becomes BTE, so Pocket is returned only for an exact BODY match.
        /// </summary>
        private Hearing_Aid_Style GetDSLHearingAidStyle(HiType hiType, HiDepth hiDepth)
        {
            // Each test has the form (X == hiType) == true, which is the same as X == hiType,
            // because == groups left to right.
            if (HiType.BTE == hiType == true)
            {
                return Hearing_Aid_Style.BTE;
            }

            if (HiType.CIC == hiType == true)
            {
                return Hearing_Aid_Style.CIC;
            }

            if (HiType.ITC == hiType == true)
            {
                // Any depth other than Deep gives plain ITC.
                if (HiDepth.Deep == hiDepth == false)
                {
                    return Hearing_Aid_Style.ITC;
                }

                return Hearing_Aid_Style.ITC_deep;
            }

            if (HiType.ITE == hiType == true)
            {
                return Hearing_Aid_Style.ITC;
            }

            if (HiType.ITEFull == hiType == true)
            {
                return Hearing_Aid_Style.ITC_deep;
            }

            if (HiType.ITER == hiType == true)
            {
                return Hearing_Aid_Style.RITE;
            }

            // Any remaining type that is not BODY falls back to BTE.
            if (HiType.BODY == hiType == false)
            {
                return Hearing_Aid_Style.BTE;

            }

            return Hearing_Aid_Style.Pocket;
        }

        /// <summary>
        /// Only the noise environment selects Environment_2; every other value, including unknown
        /// ones, uses Environment_1.
        /// </summary>
        private Program_Type GetDSLEnvironmentType(FittingEnvironmentType type)
        {
            if (type == FittingEnvironmentType.Noise == true)
            {
                return Program_Type.Environment_2;
            }

            return Program_Type.Environment_1;
        }

        /// <summary>
        /// Both null and false give Monaural; only an explicit true gives Binaural.
        /// </summary>
        private Binaural_Type GetDSLHearingAidNumber(bool? isBinaural)
        {
            if ((isBinaural != null) && (isBinaural == true))
            {
                GC.KeepAlive(this);
                return Binaural_Type.Binaural;
            }

            return Binaural_Type.Monaural;
        }


        /// <summary>
        /// A diffuse signal or the WhistleAutomatic curve takes priority and selects the 62 dBA
        /// diffuse signal. Otherwise Normal selects the 65 dBA normal signal, and any other signal
        /// selects the 65 dBA HL signal.
        /// </summary>
        private Verification_Signal  GetVerificationSignal(FittingCurveType curveType, FittingVerificationSignal signal)
        {
            if ((signal == FittingVerificationSignal.Diffuse) || (curveType == FittingCurveType.WhistleAutomatic))
            {
                return Verification_Signal.Diffuse_62_dba_SPL;
            }

            if (signal == FittingVerificationSignal.Normal)
            {
                return Verification_Signal.Normal_65_dba_SPL;
            }

            return Verification_Signal.HL_65_dba_HL;
        }

        /// <summary>
        /// Sizes do not map one to one. Small becomes Regular, Medium and Large both become Large,
        /// XLarge becomes Custom and Tight becomes Closed. Any unlisted size gives None.
        /// </summary>
        private Venting_Correction.STD_Venting_Size GetDSLVentSize(HiVentTypes size)
        {
            switch (size)
            {
                case HiVentTypes.Pinhole:
                    return Venting_Correction.STD_Venting_Size.Pinhole;
                case HiVentTypes.Small:
                    return Venting_Correction.STD_Venting_Size.Regular;
                case HiVentTypes.Medium:
                    return Venting_Correction.STD_Venting_Size.Large;
                case HiVentTypes.Large:
                    return Venting_Correction.STD_Venting_Size.Large;
                case HiVentTypes.XLarge:
                    return Venting_Correction.STD_Venting_Size.Custom;
                case HiVentTypes.Tight:
                    return Venting_Correction.STD_Venting_Size.Closed;
                default:
                    return Venting_Correction.STD_Venting_Size.None;
            }
        }

        /// <summary>
        /// Anything other than Digital, including unknown values, is treated as analog.
        /// </summary>
        private Circuit_Type GetDSLCircuitType(HiCircuitType type)
        {
            return (type == HiCircuitType.Digital) ? Circuit_Type.Digital : Circuit_Type.Analog;
        }

        /// <summary>
        /// Checked in order. InsertTip gives ER3A, Circumaural gives Habitus and Tdh gives Supra;
        /// any unlisted transducer falls back to HA1.
        /// </summary>
        private Transducer_Type GetDSLTransducerType(FittingTransducer type)
        {
            if (type == FittingTransducer.InsertTip)
            {
                return Transducer_Type.ER3A;
            }

            if (type == FittingTransducer.AD629)
            {
                return Transducer_Type.AD629;
            }

            if (type == FittingTransducer.Sennheiser_HDA200)
            {
                return Transducer_Type.Sennheiser_HDA200;
            }

            if (type == FittingTransducer.Circumaural)
            {
                return Transducer_Type.Habitus;
            }

            if (type == FittingTransducer.Tdh)
            {
                return Transducer_Type.Supra;
            }

            return Transducer_Type.HA1;
        }

        /// <summary>
        /// Dsl and unknown RECD types both map to the manual RECD procedure. GetPredictedRECDValues
        /// repeats this same mapping inline.
        /// </summary>
        private Acoustic_Transform_Procedures GetDSLRecdType(RecdType recdType)
        {
            switch (recdType)
            {
                case RecdType.Standard:
                    return Acoustic_Transform_Procedures.NAL_NL1_RECD_60dB_SPL;

                case RecdType.NalNl2:
                    return Acoustic_Transform_Procedures.NAL_NL2_RECD;

                case RecdType.Dsl:
                    return Acoustic_Transform_Procedures.Manual_RECD;

                case RecdType.NalNl1:
                    return Acoustic_Transform_Procedures.NAL_NL1_RECD;

                default:
                    return Acoustic_Transform_Procedures.Manual_RECD;
            }
        }

        /// <summary>
        /// Frees any held instance, then always creates a new one for the adult client type.
        /// Returns true only when the new pointer is non-null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool UpdateDSLMioIntance()
        {
            if (m_dslmio != null)
            {
                var ptr = m_dslmio;
                if (ptr != null)
                {
                    DestroyDSLmioIntance(ptr);
                    delete(ptr, 16);
                }
                GC.KeepAlive(this);
            }

            m_dslmio = CreateDSLMioIntance(ClientType.Adult);
            return (m_dslmio == null) != true;
        }

        /// <summary>
        /// Creates an instance only when none is held. An existing pointer is reported as true
        /// without further checks.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool EnsureDSLMioIntance()
        {
            if (m_dslmio == null)
            {
                return UpdateDSLMioIntance();
            }

            return true;
        }

        /// <summary>
        /// Frees the pointer passed in, not m_dslmio, so the field keeps its value; a null argument
        /// is ignored.
        /// </summary>
        private unsafe void DestroyDSLMioIntance(DSLmio* dslmio)
        {
            if (dslmio != null)
            {
                var ptr = dslmio;
                if (ptr != null)
                {
                    DestroyDSLmioIntance(ptr);
                    delete(ptr, 16);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Needs a live instance in m_dslmio. The age is cast to ushort, so in an unchecked context
        /// values outside 0 to 65535 wrap; for example, -1 becomes 65535.
        /// </summary>
        private unsafe void SetAge(int age)
        {
            DSLmio_set_age(m_dslmio, (ushort)age);
            // KeepAlive keeps this wrapper reachable until the native call has returned.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Raises levels below 45 to 45. Lowers levels above 84 to 84, unless the settings use a
        /// diffuse signal or the curve is WhistleAutomatic. For example, 90 becomes 84 with a
        /// normal signal but stays 90 with a diffuse one, and 30 becomes 45 in every case.
        /// </summary>
        private double FixInputLevel(FittingCurveType testType, double inputLevel)
        {
            if (inputLevel < Convert.ToDouble(45, CultureInfo.InvariantCulture))
            {
                inputLevel = Convert.ToDouble(45, CultureInfo.InvariantCulture);
            }
            else if ((inputLevel > Convert.ToDouble(84, CultureInfo.InvariantCulture)) && (m_settings.FittingDslSettings.VerificationSignal != FittingVerificationSignal.Diffuse) && (testType != FittingCurveType.WhistleAutomatic))
            {
                inputLevel = Convert.ToDouble(84, CultureInfo.InvariantCulture);
            }
            GC.KeepAlive(this);
            return inputLevel;
        }

        /// <summary>
        /// Prefixes the version text from the native library with the DSL m[i/o] label, formatted
        /// with the current culture.
        /// </summary>
        public string Version
        {
            get
            {
                var temp = DslmioVersion();
                var version = String.Format(CultureInfo.CurrentCulture, "DSL m[i/o] {0}", temp);
                GC.KeepAlive(this);
                return version;
            }
        }

        /// <summary>
        /// Write-only. Replacing the settings raises the changed flag.
        /// </summary>
        public FittingSettings PrescriptionSetting
        {
            set
            {
                m_settings = value;
                m_settingsChanged = true;
            }
        }

        /// <summary>
        /// Virtual and fixed at true here, so only a subclass can report otherwise.
        /// </summary>
        public virtual bool UserSettingsAvailible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ShowUserSettings()
        {
            return true;
        }


        /// <summary>
        /// The setter stores the points in m_bcPoints and raises the changed flag.
        /// </summary>
        public IList<Common.Interfaces.Core.Common.GainPoint> BCAudiogram
        {
            get
            {
                return null;
            }
            set
            {
                m_bcPoints = value;
                m_settingsChanged = true;
            }
        }

        /// <summary>
        /// Unlike UCLAudiogram, reading this does not call UpdateAssessment first.
        /// </summary>
        public IList<Common.Interfaces.Core.Common.GainPoint> ACAudiogram
        {
            get
            {
                return m_acPoints;
            }
            set
            {
                m_acPoints = value;
                m_settingsChanged = true;
            }
        }

        /// <summary>
        /// Each read calls UpdateAssessment before returning the stored list. A write only stores
        /// the list and raises the flag.
        /// </summary>
        public IList<Common.Interfaces.Core.Common.GainPoint> UCLAudiogram
        {
            get
            {
                UpdateAssessment();
                return m_uclPoints;
            }
            set
            {
                m_uclPoints = value;
                m_settingsChanged = true;
            }
        }

        /// <summary>
        /// Releases the held instance so the next ensure call creates a new one; clientSettings
        /// is not read.
        /// </summary>
        public unsafe void SetClient(FittingClientSettings clientSettings)
        {
            DisposeDSLmio();
        }

        /// <summary>
        /// Stores the points and parameters as a pair and raises the changed flag; neither is
        /// checked for null here.
        /// </summary>
        public void SetRECD(IList<Common.Interfaces.Core.Common.GainPoint> recd, IRecdParams recdPartams)
        {
            m_recdPoints = recd;
            m_recdParams = recdPartams;
            m_settingsChanged = true;
        }

        /// <summary>
        /// The getter returns the stored list itself; the setter also raises the changed flag.
        /// </summary>
        public IList<Common.Interfaces.Core.Common.GainPoint> REUGValues
        {
            get
            {
                return m_reugPoints;
            }
            set
            {

                m_reugPoints = value;
                m_settingsChanged = true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool InputLevelChangable()
        {
            return true;
        }

        public double InputLevel
        {
            set { }
        }

        /// <summary>
        /// Clamps the input level by the same rule as FixInputLevel, calls UpdateAssessment, and
        /// asks ReportDSLmioTarget for the points at the clamped level. Returns null when the
        /// report yields null.
        /// </summary>
        public IList<Common.Interfaces.Targets.FittingPoint> GetTargetCurve(Common.Interfaces.Enums.Earside earside, FittingCurveType testType, double inputLevel )
        {
            var fixedInputLevel = inputLevel;

            if (fixedInputLevel < Convert.ToDouble(45, CultureInfo.InvariantCulture))
            {
                fixedInputLevel = Convert.ToDouble(45, CultureInfo.InvariantCulture);
            }
            else if ((fixedInputLevel > Convert.ToDouble(84, CultureInfo.InvariantCulture)) && (m_settings.FittingDslSettings.VerificationSignal != FittingVerificationSignal.Diffuse) && (testType != FittingCurveType.WhistleAutomatic))
            {
                fixedInputLevel = Convert.ToDouble(84, CultureInfo.InvariantCulture);
            }
            GC.KeepAlive(this);

            UpdateAssessment();

            var points = ReportDSLmioTarget(earside, testType, fixedInputLevel);
            if (points == null)
            {
                return null;
            }
            // Points are changed in place, giving each a window of 15 on either side of its gain.
            // For example, a gain of 20 gives Min 5 and Max 35.
            foreach (var p in points)
            {
                p.Min = p.Gain - 15;
                p.Max = p.Gain + 15;
            }

            GC.KeepAlive(this);
            return points;
        }

        /// <summary>
        /// Each read calls UpdateAssessment first; UCLAudiogramInSPL below returns its list without
        /// doing so.
        /// </summary>
        public IList<Common.Interfaces.Core.Common.GainPoint> ACAudiogramInSPL
        {
            get
            {
                UpdateAssessment();
                return m_acPointsInSPL;
            }
        }

        public IList<Common.Interfaces.Core.Common.GainPoint> UCLAudiogramInSPL
        {
            get
            {
                return m_uclPointsInSPL;
            }
        }

        public string ApplicationInstallPath
        {
            set
            {
                m_applicationPath = value;
            }
        }

        /// <summary>
        /// All three speech spectrum methods return their cached list as it stands, without calling
        /// UpdateAssessment.
        /// </summary>
        public IList<Common.Interfaces.Core.Common.GainPoint> SpeechSpectrumAverage([MarshalAs(UnmanagedType.U1)]bool unaplified)
        {
            return m_speechSpectrumAverage;
        }

        public IList<Common.Interfaces.Core.Common.GainPoint> SpeechSpectrumValleys([MarshalAs(UnmanagedType.U1)]bool unaplified)
        {
            return m_speechSpectrumValleys;
        }

        public IList<Common.Interfaces.Core.Common.GainPoint> SpeechSpectrumPeaks([MarshalAs(UnmanagedType.U1)]bool unaplified)
        {
            return m_speechSpectrumPeaks;
        }
        /// <summary>
        /// For adults no instance is created, and a null pointer is passed to
        /// ReportPredictedTransforms. For any other client type, a temporary instance for that
        /// client is created, used for this one report and then freed. m_dslmio is untouched in
        /// both cases.
        /// </summary>
        public unsafe IList<Common.Interfaces.Core.Common.GainPoint> GetPredictedRECDValues(ClientType clientType)
        {
            DSLmio* dslmio = null;
            DSLmio* ptr;
            
            if (clientType != ClientType.Adult)
            {
                dslmio = CreateDSLMioIntance(clientType);
            }

            Acoustic_Transform_Procedures transform;
            // Same RecdType mapping as GetDSLRecdType, read from the output settings.
            switch (m_settings.FittingOutputSettings.RecdType)
            {
                case RecdType.Standard:
                    transform = Acoustic_Transform_Procedures.NAL_NL1_RECD_60dB_SPL;
                    break;
                case RecdType.NalNl2:
                    transform = Acoustic_Transform_Procedures.NAL_NL2_RECD;
                    break;
                case RecdType.Dsl:
                    transform = Acoustic_Transform_Procedures.Manual_RECD;
                    break;
                case RecdType.NalNl1:
                    transform = Acoustic_Transform_Procedures.NAL_NL1_RECD;
                    break;
                default:
                    transform = Acoustic_Transform_Procedures.Manual_RECD;
                    break;
            }

            IList<Common.Interfaces.Core.Common.GainPoint> retValue = ReportPredictedTransforms(Acoustic_Transform_Type.Predicted_Transform, transform, dslmio);
            // The temporary instance is freed only after the report has been produced, and the
            // report list is returned.
            ptr = dslmio;
            if (ptr != null)
            {
                DestroyDSLmioIntance(ptr);
                delete(ptr, 16);
                GC.KeepAlive(this);
            }
            return retValue;
        }

        /// <summary>
        /// Frees the native instance whether or not disposing is true. Because DisposeDSLmio clears
        /// the field, repeat calls do nothing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]  bool disposing)
        {
            DisposeDSLmio();
        }
        
        /// <summary>
        /// Releases the native instance first, then suppresses finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
