/*
 * Maps calibration types to an index and to mic flags.
 */
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;

namespace Modules.RemModule.ViewModels.RemCommon
{
  public static class RemHitCalibrationTypeExtensions
  {
    /// <summary>
    /// Both difference types give index 1, all others 0.
    /// </summary>
    public static int Index(this RemHitCalibrationType calType) => calType == RemHitCalibrationType.MicsDifference || calType == RemHitCalibrationType.CoilMicsDifference ? 1 : 0;

    public static RemHitMics ToMicType(this RemHitCalibrationType calType)
    {
      // Any type not listed gives a value with no mic flags set.
      int mics = 0;
      if (calType == RemHitCalibrationType.SpeakerPressure)
        mics |= (int)RemHitMicsFlags.Reference;
      else if (calType == RemHitCalibrationType.MicsDifference)
        mics |= (int)RemHitMicsFlags.Probe;
      else if (calType == RemHitCalibrationType.CoilMicsDifference)
        mics |= (int)(RemHitMicsFlags.Probe | RemHitMicsFlags.Box);
      return (RemHitMics) mics;
    }
  }
}
