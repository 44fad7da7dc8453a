using System.ComponentModel;
using System.Linq.Expressions;


namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Reads RMS from the current transducer; SignalType and Frequency have no defaults, so set both
/// before Start.
/// </summary>
public interface IAudiometerRmsReader : INotifyPropertyChanged
{
	/// <summary>
	/// All possible signal types, no defaults
	/// </summary>
	global::Common.Interfaces.Enums.SignalType SignalType { get; set; }

	/// <summary>
	/// All possible frequencies, no defaults
	/// </summary>
	int Frequency { get; set; }

	/// <summary>
	/// Rms value read from the current transducer
	/// </summary>
	double Rms { get; }

	/// <summary>
	/// Start reading currrent transducer's Rms value
	/// </summary>
	void Start();

	/// <summary>
	/// Stop reader
	/// </summary>
	void Stop();
}
}
