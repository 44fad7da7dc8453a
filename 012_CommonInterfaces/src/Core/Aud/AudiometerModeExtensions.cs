namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Groups AudiometerMode values into behaviour classes so callers test a class instead of listing
/// modes.
/// </summary>
public static class AudiometerModeExtensions
{
#region public functions

	// Test modes
	public static bool IsNormal(this AudiometerMode mode) => mode == AudiometerMode.Normal;

	// legacy meaning: use calibration level, disable "Correction on/off"
	public static bool IsLikeNormal(this AudiometerMode mode) => mode == AudiometerMode.Normal || mode.IsStreaming();

	// disable "Correction on/off" but allow activating streaming channel
	public static bool IsStreaming(this AudiometerMode mode) => mode == AudiometerMode.ExternalStreaming || mode == AudiometerMode.SharedStreaming;

	// Playback duration depends on audio file
	public static bool IsPlayback(this AudiometerMode mode) => mode == AudiometerMode.Playback;


	// Calibration modes
	public static bool IsCalibration(this AudiometerMode mode) => mode == AudiometerMode.Calibration || mode == AudiometerMode.DirectCalibration;

	/// <summary>
	/// DirectCalibration also counts as IsCalibration, so check this first where the two must be
	/// told apart.
	/// </summary>
	public static bool IsDirectCalibration(this AudiometerMode mode) => mode == AudiometerMode.DirectCalibration;

	/// <summary>
	/// Only Playback takes its target level from outside; it currently matches the same mode as
	/// IsPlayback.
	/// </summary>
	public static bool IsExternalTargetLevel(this AudiometerMode mode) => mode == AudiometerMode.Playback;
#endregion
}
}
