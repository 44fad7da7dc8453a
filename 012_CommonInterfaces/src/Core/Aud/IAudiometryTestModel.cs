using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Generic Test Model interface
/// </summary>
public interface IAudiometryTestModel : INotifyPropertyChanged
{
	/// <summary>
	/// Current standard, the model reset with this value is normally called on standard change
	/// </summary>
	AudStandard AudStandard { get; }

	/// <summary>
	/// Currently test earside
	/// </summary>
	Earside Earside { get; set; }

	/// <summary>
	/// Currently selected transducer
	/// </summary>
	ITransducer Transducer { get; }

	/// <summary>
	/// All transducers as selected on reset, no default, must be one of (but maybe filtered out):
	/// Configuration.PreferredLeftTransducers, Configuration.PreferredRightTransducers,
	/// Configuration.PreferredBothTransducers, Configuration.PreferredSharedTransducers
	/// Filtered transducers based on signal support
	/// </summary>
	IList<ITransducer> Transducers { get; }

	/// <summary>
	/// Current test frequency, limited by the current transducer
	/// </summary>
	int Frequency { get; set; }

	/// <summary>
	/// True if the current transducer supports high frequencies
	/// </summary>
	bool IsHighFrequencySupported { get; }

	/// <summary>
	/// Default level, same level is used with masking
	/// </summary>
	int Level { get; set; }

	/// <summary>
	/// 2nd level used by bone and sound field transducers in ANSI standard
	/// </summary>
	int Level2 { get; set; }

	/// <summary>
	/// All possible levels from [DeltaRealEar + 0]dB to [DeltaRealEar + 120]dB with units (not valid for <see cref="Level2"/>)
	/// </summary>
	int LevelUnits { get; }

	/// <summary>
	/// Signal on/off, also resets <see cref="ThresholdType"/>. Also use ThresholdType to see if the signal is above or below hearing threshold
	/// </summary>
	bool IsSignalPresented { get; set; }

	/// <summary>
	/// All possible signals (<see cref="SignalType.None"/>, <see cref="SignalType.Sweep"/> is not implemented as a <see cref="IAudiometryTestModel"/> test)
	/// </summary>
	SignalType SignalType { get; set; }

	/// <summary>
	/// All possible pulse types, use to set pulse on/off times
	/// </summary>
	PulseType PulseType { get; set; }

	/// <summary>
	/// Only masking signal is used, rest unused
	/// </summary>
	SignalType MaskingSignalType { get; set; }

	/// <summary>
	/// On/off of masking signal
	/// </summary>
	bool IsMaskingPresented { get; set; }

	/// <summary>
	/// <see cref="Earside"/> except "None" when both are written
	/// </summary>
	Earside MaskingEarside { get; set; }

	/// <summary>
	/// True, if either primary signal or masking signal is activ
	/// </summary>
	bool IsSoundAudible { get; }

	/// <summary>
	/// Patient Response
	/// </summary>
	IPatientResponse PatientResponse { get; }

	/// <summary>
	/// ThresholdType type
	/// </summary>
	ThresholdType ThresholdType { get; set; }

	/// <summary>
	/// Input mode for the test; the audiometer exposes the same concept globally.
	/// </summary>
	AudioMode AudioMode { get; set; }

	/// <summary>
	/// The audiometer that drives this model's signals.
	/// </summary>
	IAudiometer Audiometer { get; }
}
}
