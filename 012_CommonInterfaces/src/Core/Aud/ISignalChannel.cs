using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// One signal path from input through gain and level to its output channels; it supports suspending
/// updates.
/// </summary>
public interface ISignalChannel : INotifyPropertyChanged, ISuspendUpdate
{
	///<summary>
	/// read only identifier of this channel
	///</summary>
	int Index {get; }

	///<summary>
	/// enable / disable the output
	///</summary>
	bool IsActive {get; set; }

	///<summary>
	/// the type of signal that is currently playing on this channel
	///</summary>
	SignalType SignalType {get; set; }

	///<summary>
	/// Use this signal type for calibration instead <see cref="SignalType"/>
	///</summary>
	System.Nullable<SignalType> ProxySignalType {get; set; }

	/// <summary>
	/// reads the input type for this point of the chain
	/// </summary>
	InputType InputType {get ;}

	///<summary>
	/// the source channel for this signal
	///</summary>
	int InputChannel {get; set; }

	///<summary>
	/// true to use the second channel in stereo or multi signals
	///</summary>
	bool SwapInputChannels {get; set; }

	///<summary>
	/// the amount of gain to apply to the input
	///</summary>
	double InputGain {get; set; }

	///<summary>
	/// the amount of gain that exist on the different inputs applied to the input before the eart chosen
	///</summary>
	IList<double> InputGains { get; }

	///<summary>
	/// the range of possible input gain values, dubrious
	///</summary>
	System.ValueTuple<double, double> InputGainRange { get; }

	///<summary>
	/// the channels with its corresponding transducers that are connected to this signal
	///</summary>
	IList<IOutputChannel> OutputChannels { get; }

	///<summary>
	/// When Activate is used one channel should be selected
	///</summary>
	IOutputChannel OutputChannel {get; set; }

	///<summary>
	/// Last set level, see notes on SetLevel for channel behavior
	///</summary>
	double Level {get; set; }

	///<summary>
	/// Minimum output level
	///</summary>
	double MinLevel {get; }

	///<summary>
	/// Maximum output level
	///</summary>
	double MaxLevel {get; }

	/// <summary>
	/// Calculates max level
	/// </summary>
	/// <param name="frequency"></param>
	/// <param name="signalType"> signal type
	///				Undefined: this signal type
	///				other than Undefined: given signal type </param>
	/// <param name="audioMode"> audiomode
	///				null: this audiomode
	///				other than null: given audiomode
	/// <returns>Max level in dB </returns>
	double GetMaxLevel(int frequency, SignalType signalType = SignalType.None, AudioMode? audioMode = null);

	///<summary>
	/// Maximum spl limit, Null if not set
	///</summary>
	double? MaxSplLimit {get; set;}

	/// <summary>
	/// Test frequency of this channel.
	/// </summary>
	int Frequency { get; set; }

	/// <summary>
	/// Turns the presentation of this channel's signal on or off.
	/// </summary>
	bool IsSignalPresented {get; set; }

	/// <summary>
	/// Read only; it reports whether sound is actually being output.
	/// </summary>
	bool IsSoundAudible { get; }

	/// <summary>
	/// Pulse pattern applied while the signal is presented.
	/// </summary>
	PulseType PulseType {get; set; }

	/// <summary>
	/// Notifies the channel that calibration data has changed.
	/// </summary>
	void CalibrationChanged();

	///<summary>
	/// Set Speech Equalization type, if null, disable equalization
	///</summary>
	SpeechEqType? EqualizerType {get; set ; }

	/// <summary>
	/// Set customized Speech Equalization response
	/// </summary>
	/// <param name="equalization">customized response</param>
	/// <param name="crossFadeTime">Cross fade time in seconds, zero: switch immediately</param>
	/// <param name="force">force refresh</param>
	bool SetEqualization(IEqualization equalization, int crossFadeTime = 0, bool force = false);

	///<summary>
	/// Compressor data, based on <see cref="EqualizerType"/>
	/// Speech Equalizer must be enabled, otherwise set throws <see cref="ArgumentException"/>
	///</summary>
	CompressorData Compression { get; set; }

	/// <summary>
	/// External Audio Stream
	/// </summary>
	IExternalAudioStream ExternalAudioStream { get; set; }
}
}
