/*
 * Holds the free-field speaker settings for REM. They choose which hardware drives the speaker (a
 * usable audiometer if preferred, otherwise the diagnostic hardware), which free-field output on
 * it to use, and one calibration id each for the plain and the amplified output. OutputHardware
 * picks the hardware. AvailableFFOutputs lists that device's free-field outputs, and
 * IsAmplifiedFFAvailable and the OutputType getter are both derived from that list. Changing
 * PreferAudiometerOutput hands the new hardware to AvailableOutputsHelper and raises change
 * notifications for every property derived from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
    /// <summary>
    /// Free field speaker settings.
    /// Support amplified speaker
    /// </summary>
    public class FFSpeakerSettings : Settings
    {
        #region PreferAudiometerOutput
        [VisibilityBinding("IsAudiometerOutputAvailable")]
        [Group("Output_Group")]
        [Label("PreferAudiometerOutput_Desc")]
        public bool PreferAudiometerOutput
        {
            get { return m_preferAudiometerOutput; }
            set
            {
                // The block runs only when SetProperty reports a change. OutputHardware depends on
                // this flag, so the helper gets the newly chosen hardware. OutputType,
                // IsAmplifiedFFAvailable and AvailableFFOutputs have no backing fields of their
                // own, so their change notifications must be raised here by hand.
                if (SetProperty(value, ref m_preferAudiometerOutput, nameof(PreferAudiometerOutput)))
                {
                    AvailableOutputsHelper.Hardware = OutputHardware;

                    OnPropertyChanged(nameof(OutputType));
                    OnPropertyChanged(nameof(IsAmplifiedFFAvailable));
                    OnPropertyChanged(nameof(AvailableFFOutputs));
                }
            }
        }
        #endregion

        private bool m_useInlineSpeakerCalibration;
        /// <summary>Whether the REM core corrects the free-field speaker by its calibration while measuring.</summary>
        public bool UseInlineSpeakerCalibration
        {
            get { return m_useInlineSpeakerCalibration; }
            set { SetProperty(value, ref m_useInlineSpeakerCalibration, nameof(UseInlineSpeakerCalibration)); }
        }

        /// <summary>
        /// Returns the audiometer hardware only when a hardware manager is registered and the
        /// audiometer hardware exists, is a different object from the diagnostic hardware, and has
        /// a device exposing IOutputControl. In every other case it returns null, and callers fall
        /// back to the diagnostic hardware.
        /// </summary>
        private IHardware GetAudiometerHardware()
        {
            var hwManager = SuiteProps.Resolve<IHardwareManager>();
            if (hwManager == null)
                return null;
            var hw = hwManager.GetHardware(ModuleId.Aud, false);
            // If the audiometer and diagnostic lookups return the same instance, there is no
            // separate audiometer, so it is not offered as an alternative.
            if (hw != null && hw != hwManager.GetHardware(ModuleId.Diagnostic, false) && hw.Device.GetInterface<IOutputControl>() != null)
                return hw;
            return null;
        }

        #region OutputHardware [private]
        [JsonIgnore]
        [DoNotShow]
        private IHardware OutputHardware
        {
            get
            {
                // Falls back to the diagnostic hardware when the audiometer is not preferred or no
                // usable audiometer exists. Returns null only without a hardware manager.
                var ffHardware = PreferAudiometerOutput ? GetAudiometerHardware() : null;
                if (ffHardware == null)
                {
                    var hwManager = SuiteProps.Resolve<IHardwareManager>();
                    if (hwManager == null)
                        return null;
                    ffHardware = hwManager.GetHardware(ModuleId.Diagnostic, true);
                }
                return ffHardware;
            }
        }
        #endregion

        #region IsAudiometerOutputAvailable
        [JsonIgnore]
        [DoNotShow]
        public bool IsAudiometerOutputAvailable
        {
            // This is also the visibility source of PreferAudiometerOutput, so the option only
            // matters when this is true.
            get { return GetAudiometerHardware() != null; }
        }
        #endregion

        #region AvailableFFOutputs
        /// <summary>
        /// Boxed to object to serve as an available-values list. With no hardware manager, the list
        /// falls back to a single FF entry, so it is never null. Hardware with no free-field
        /// outputs gives an empty list.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        public IList<object> AvailableFFOutputs => OutputHardware?.Device.Outputs.Where(o => o.IsFF()).Cast<object>().ToList()
                                                      ?? (IList<Object>) new List<object> {OutputType.FF};
        #endregion

        #region IsAmplifiedFFAvailable
        [JsonIgnore]
        [DoNotShow]
        public bool IsAmplifiedFFAvailable
        {
            get
            {
                var availableFfOutputs = AvailableFFOutputs;
                // Elements are cast straight back to OutputType, so the list must hold only
                // OutputType values.
                return availableFfOutputs.Any(o => (OutputType) o == OutputType.FFAmp);
            }
        }
        #endregion
        #region OutputType
        [VisibilityBinding("IsAmplifiedFFAvailable")]
        [AvailableValuesProperty("AvailableFFOutputs")]
        [View(ViewType.ListRadioButton)]
        [Group("Output_Group")]
        [Label("Output_Desc")]
        public OutputType OutputType
        {
            // A stored value that the current hardware does not offer reads as FF without being
            // overwritten. Example: FFAmp is stored, then the hardware changes to one without an
            // amplified output. The getter returns FF, and FFAmp comes back once that output is
            // listed again.
            get { return AvailableFFOutputs.Any(o => (OutputType)o == m_outputType) ? m_outputType : OutputType.FF; }
            set
            {
                // None is never stored; it is normalised to the plain free-field output.
                if (value == OutputType.None)
                    value = OutputType.FF;
                SetProperty(value, ref m_outputType, nameof(OutputType));
            }
        }
        #endregion

        #region FFSpeakerEqu
        [DoNotShow]
        [View(ViewType.ComboBox)]
        [Group("Output_Group")]
        [Label("FFSpeakerEqu_Desc")]
        public Guid? SpeakerCalibrationId
        {
            get { return m_speakerCalibrationId; }
            set { SetProperty(value, ref m_speakerCalibrationId, nameof(SpeakerCalibrationId)); }
        }
        #endregion
        #region AmplifiedSpeakerCalibrationID
        [DoNotShow]
        [View(ViewType.ComboBox)]
        [Group("Output_Group")]
        [Label("FFAmpSpeakerEqu_Desc")]
        public Guid? AmplifiedSpeakerCalibrationId
        {
            get { return m_ampSpeakerCalibrationId; }
            set { SetProperty(value, ref m_ampSpeakerCalibrationId, nameof(AmplifiedSpeakerCalibrationId)); }
        }
        #endregion

        #region Methods (GetSpeakerCalibrationID, SetSpeakerCalibrationId)
        public Guid? GetSpeakerCalibrationId(OutputType outputType)
        {
            // The type is first mapped through Output(); only a result of FFAmp selects the
            // amplified id, and every other value gets the plain speaker id.
            return outputType.Output() == OutputType.FFAmp ? m_ampSpeakerCalibrationId : m_speakerCalibrationId;
        }

        public void SetSpeakerCalibrationId(OutputType outputType, Guid? guid)
        {
            // Unlike the getter, this switches on the raw value: only FFAmp and FF store an id,
            // and any other output type leaves both ids unchanged.
            switch (outputType)
            {
                case OutputType.FFAmp:
                    AmplifiedSpeakerCalibrationId = guid;
                    break;

                case OutputType.FF:
                    SpeakerCalibrationId = guid;
                    break;
            }
        }
        #endregion

        #region Fields
        private Guid? m_speakerCalibrationId;
        private Guid? m_ampSpeakerCalibrationId;
        private OutputType m_outputType = OutputType.FF;
        private bool m_preferAudiometerOutput;
        #endregion
    }
}
