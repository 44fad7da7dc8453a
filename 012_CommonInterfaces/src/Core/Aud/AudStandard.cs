using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Undefined comes first, so it is the default(AudStandardType) value.
/// </summary>
public enum AudStandardType
{
	Undefined,
	ANSI,
	IEC,
	HTL25dB
}

/// <summary>
/// IsLikeNormal and IsStreaming depend on these members, so a new mode must be added to the
/// matching extension as well.
/// </summary>
public enum AudiometerMode
{
	Normal,
	Calibration,
	DirectCalibration,
	Playback,
	ExternalStreaming,	// external streaming source
	SharedStreaming,    // common streaming source proxy channel
	Monitor,            // listening only: no signal is put out
	Talk                // talk over: outputs beside the transducers are offered too
}

/// <summary>
/// Core services shared by audiometry: hardware, standard, transducers and custom signals.
/// </summary>
public interface IAudCore
{
	/// <summary>
	/// Hardware
	/// </summary>
	global::Common.Interfaces.Hardware.IHardware Hardware { get; set; }	// device, snake and earphones

	/// <summary>
	/// Related standard
	/// </summary>
	AudStandard Standard { get; set; }

	/// <summary>
	/// TransducerManager
	/// </summary>
	ITransducerManager TransducerManager { get; }

	// Get preferred (default) transducers identification. The call back parameter options are
	// Options transducerType: Headphone, Insert, Bone, Soundfield, Keyboard
	// Options type: Main, Recommended, Favorite, Brand
	System.Func<TransducerType, int, System.String> GetPreferredTransducer // Typically -> Hardware.GetPreferredTransducer
	{
		// Takes a transducer type and an option index and returns a transducer identification
		// string; it may be unset, so check for null before calling.
		get; set;
	}

	/// <summary>
	/// Custom signal manager (mask files, calibration files)
	/// </summary>
	ICustomSignalManager CustomSignalManager { get; }
}
}
