using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Audiometer control contract; it supports suspending updates and owns resources released by
/// Dispose.
/// </summary>
public interface IAudiometer : ISuspendUpdate, IDisposable
{
	///<summary>
	///Mode of operation
	///</summary>
	AudiometerMode Mode {get; set; }

	/// <summary>
	/// holds the used Hardware
	/// </summary>
	IHardware Hardware {get;}

	/// <summary>
	/// enumerates the outputs that are required for this implementation
	/// </summary>
	IList<OutputType> Outputs {get;}

	/// <summary>
	/// Negotiate the possible transducers, the transducers with the first match wins.
	/// </summary>
	/// <param name="transducers">Transducers that are acceptable. Sorted by preference</param>
	/// <returns> True if at least one transducer has been selected or false
	///         if there are no suitable transducers available </returns>
	bool NegotiateTransducers(IList<ITransducer> transducers);

	/// <summary>
	/// Negotiate the possible frequencies, the frequences with the first match wins.
	/// </summary>
	/// <param name="frequencies">Frequencies that are acceptable. Sorted by preference</param>
	/// <returns> True if at least one frequency has been selected or false
	///         if there are no suitable frequencies available </returns>
	bool NegotiateFrequencies(IList<int> frequencies);


	/// <summary>
	/// Negotiate the possible signals, the signals with the first match wins.
	/// </summary>
	/// <param name="signalTypes">Signals that are acceptable. Sorted by preference</param>
	/// <returns> True if at least one signal has been selected or false
	///         if there are no suitable signals available </returns>
	bool NegotiateSignals(IList<SignalType> signalTypes);

	///<summary>
	/// This enables you to change specific output settings
	/// The values reset to the users default values on Standard change
	///</summary>
	IList<ISignalChannel> Channels {get;}


	///<summary>
	/// Audiometric standard related to currently negotiated channels
	///</summary>
	AudStandard Standard {get; set; }

	///<summary>
	/// Global input setting
	///</summary>
	AudioMode AudioMode {get; set; }

	/// <summary>
	/// Absolute maximum level
	/// </summary>
	double GetAbsMaxLevel(OutputType outputType, SignalType signalType, int frequency);

	///<summary>
	/// Calculate the target offset based on transducer calibration
	///</summary>
	double CalculateTargetOffset(ISignalChannel signalChannel, Earside earsdie, ITransducer transducer, int? frequency = null, SignalType? signalType = null, AudioMode? audioMode = null);


	// Speech Equalizer type
	SpeechEqType SpeechEqType {get; set; }

	/// <summary>
	/// Hardware monitor
	/// </summary>
	IHardwareMonitor Monitor { get; }

	/// <summary>
	/// Talk forward
	/// </summary>
	IHardwareTalkForward TalkForward { get; }

	/// <summary>
	/// VuMeter for microphone inputs
	/// </summary>
	IVuMeter VuMeter { get; }

	/// <summary>
	///  Number of microphones supported by the siganl processing
	///  to be used for example in Speech Audiometry
	/// </summary>
	int MicrophoneNumber { get; }

	/// <summary>
	/// Currently used Microphone
	///  0: first mic (from the very first version)
	///  1: second mic
	///  2: third mic
	///  99: any mic depending on who has more power
	/// </summary>
	int MicrophoneIndex { get ; set; }

	/// <summary>
	/// Wave file player
	/// </summary>
	IMediaPlayer WavePlayer { get; }

	/// <summary>
	/// CD player
	/// </summary>
	IMediaPlayer CdPlayer { get; }

	/// <summary>
	/// Push button state of the patient, shared with test models.
	/// </summary>
	IPatientResponse PatientResponse {get; }

	/// <summary>
	/// Custom Signal source (mask files, calibration files)
	/// </summary>
	ICustomSignalManager CustomSignalManager {get; set ; }

	/// <summary>
	/// Read only flag, set to true if c# hardware simulation is being used
	/// </summary>
	bool IsSimulated {get ; }

	/// <summary>
	/// Activate audiometer, should stream silence until sound is demanded
	/// </summary>
	void Activate();

	/// <summary>
	/// Deactivate audiometer, should stop streaming sound
	/// </summary>
	void Deactivate();

	/// <summary>
	/// Indicates if the original audiometer has been signaled for activation
	/// </summary>
	bool IsActive {get; }

	/// <summary>
	/// Hard Mute output waveforms
	/// </summary>
	void MuteOutputs(bool mute);

	/// <summary>
	/// Signal update control
	/// </summary>
	bool IsSignalSuspended {get;set; }

	/// <summary>
	/// Signal update
	/// Should not be needed to call from outside, but for clients not depending on
	/// granular change notification it might be needed to call this once after a bunch of
	/// settings have been adjusted.
	/// </summary>
	void Update();


	// time while signal is presented
	int PulseOnTime {
		// Pulse on time; any unit is defined by the implementation.
		get; set;
	}

	// time if signal is absent
	int PulseOffTime {
		// Pulse off time, which together with PulseOnTime gives one pulse period.
		get; set;
	}

	// modulation frequency
	int WarbleModulationFrequency {
		// Modulation rate used for warble tones.
		get; set;
	}
	// warble deviation in percent of input frequency
	int WarbleDeviationPercent {
		// Deviation as a percent of the carrier: at 1000 Hz, a value of 5 sweeps about ±50 Hz.
		get; set;
	}

	/// <summary>
	/// Playback latency in milliseconds
	/// </summary>
	double PlaybackLatency {
		// Read only; it gives the delay between starting playback and the sound being heard, which
		// is useful for lining up timing.
		get;
	}

	/// <summary>
	/// External or loopback input device properties
	/// </summary>
	IStreamingDeviceInfo StreamingDeviceInfo {
		// Describes the streaming source, whether external or loopback.
		get;
	}

	///<summary>
	/// Get current equalizer response
	///</summary>
	///<param name="earside"> earside to retrieve data </param>
	///<param name="response"> optional response to fill (if not null) </param>
	///<returns> true if successful </returns>
	bool GetEqualizerResponse(Earside earside, ref IList<System.Windows.Point> response);

	/// <summary>
	/// Loopback control interface
	/// </summary>
	ILoopbackControl LoopbackControl {
		// Controls for choosing and switching loopback input devices.
		get;
	}

	/// <summary>
	/// Tinnitus control
	/// When activated, the existing tinnitus signal will get the tinnitus control interface
	/// the current instance will be disposed of.
	/// </summary>
	/// <param name="activate">true to activate, false to return to initial (before activate call) settings</param>
	/// <param name="softReset">Reset tinnitus plugin instance on activate </param>
	/// <returns>tinnitus control interface</returns>
	ITinnitusControl ActivateTinnitusControl(bool activate, bool softReset = false);
}
}
