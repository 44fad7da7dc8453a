using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Detector;

namespace Peldador.Gen2.PortableMEA.Timpani.Detector
{
    /// <summary>
    /// Detects Timpani devices (IM1PA) and docking stations (IM1PB).
    /// </summary>
    public class TimpaniDetectorProxy : PortableMEADetectorProxy
    {
        public static TimpaniDetectorProxy Instance { get; } = new TimpaniDetectorProxy();

        private TimpaniDetectorProxy()
            : base(DeviceModelCode.IM1PA, DeviceModelCode.IM1PB)
        {
        }
    }
}
