/*
 * A Hit test that reports reference and coupler microphone levels and has a switchable tone with a
 * settable level.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IMicCalibrationTest : IHitTest, INotifyPropertyChanged
    {
        double RefMicLevel { get; }
        double CouplerMicLevel { get; }

        /// <summary>
        /// Starts an automatic calibration of the given microphones toward targetlevel;
        /// IsAutoCalibrating tracks it.
        /// </summary>
        void StartAutoCalibrate(HitMics hitMics, double targetlevel);
        void StopAutoCalibrate();
        bool IsAutoCalibrating { get; }

        double ToneLevel { get; set; }
        bool IsTonePlaying { get; set; }
            
    }
}
