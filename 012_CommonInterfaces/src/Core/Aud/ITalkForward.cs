using System;
using System.ComponentModel; // note in this API, we use the standard PropertyChange event -- why would we change that?
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// An ITalkForward creates a way to "route" the external microphone to the ear speaker.
    /// This can be done to test that the ear speaker is working et.
    /// </summary>
    public interface ITalkForward : INotifyPropertyChanged
    {
        /// <summary>
        /// Stop/start talk forward.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Returns a tuple containing the min/max allowed input gain (using a log curve) for the talk forward.
        /// </summary>
        Tuple<double, double> InputGainRange { get; }

        ///<summary>
        /// Gets or sets the microphone number that we are using for talk forward.
        /// </summary>
        int MicrophoneNumber {get;}
        /// <summary>
        /// MicrophoneIndex is settable while MicrophoneNumber is read-only; the shown contract does
        /// not state how the two relate, so check an implementation before assuming one is the
        /// other plus one.
        /// </summary>
        int MicrophoneIndex { get; set; }

        /// <summary>
        /// Gets or sets the returns a multiplier (<>0-1>) controlling talk forward input gain.
        /// </summary>
        double InputGain { get; set; }

        /// <summary>
        /// Gets or sets the auxiliary input device for talk-forward, or null if none.
        /// </summary>
        IStreamingDeviceInfo AuxDevice { get; set; }

        /// <summary>
        /// Returns a tuple containing the min/max allowed input gain (using a log curve) for the auxiliary input in talk forward mode.
        /// </summary>
        Tuple<double, double> AuxInputGainRange { get; }

        /// <summary>
        /// Gets or sets the auxiliary input gain for talk forward, in the range <0-1>.
        /// </summary>
        double AuxInputGain { get; set; }

        /// <summary>
        /// Returns a tuple containing the min/max allowed absolute TF level in dBSPL. 
        /// </summary>
        Tuple<double, double> LevelRange { get; }

        /// <summary>
        /// Gets or sets the absolut TF level in dBSPL. 
        /// </summary>
        double Level { get; set; }

        /// <summary>
        /// Gets or sets if the the level set should be used as default level when activating TF.
        /// </summary>
        bool SaveDefaultLevel { get; set; }

        /// <summary>
        /// Gets the level of the VU meter (in range <0-1>) for the talk forward microphone. 
        /// </summary>
        double InputVuMeterLevel { get; }
    }
}
