using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Cores.Core.RemHit;

namespace Cores.Core.Rem
{
    /// <summary>
    /// The REM measurement core: the probe core of the REM module with its MPO control, the probe
    /// state monitor and speaker calibrations of the hardware, and an output hardware of its own.
    /// </summary>
    public class RemCore : RemHitCore, IRemCore
    {
        public RemCore(int coreNumber, MeasurementSettings measurementSettings, GeneralRemSettings generalRemSettings, IPlaylistManager playlistManager)
            : base(coreNumber, measurementSettings, generalRemSettings, playlistManager)
        {
            MpoControl = new MpoControl(this);
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Hardware)) OnPropertyChanged(nameof(ProbeStateMonitor));
            };
        }

        /// <summary>The REM hardware has two probes, left and right.</summary>
        public override int ProbeNumber => 2;

        public IHardware OutputHardware { get; set; }
        public IMpoControl MpoControl { get; }
        public IRemProbeStateMonitor ProbeStateMonitor => Hardware?.Device?.GetInterface<IRemProbeStateMonitor>();
        public ISpeakerCalibrationManager SpeakerCalibrationManager => Hardware?.Device?.GetInterface<ISpeakerCalibrationManager>();
    }
}
