using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Detector;

namespace Peldador.Gen2.PortableMEA.EasyTymp.Detector
{
    /// <summary>
    /// Detects EasyTymp devices (IM1PM) and docking stations (IM1PN).
    /// </summary>
    public class EasyTympDetectorProxy : PortableMEADetectorProxy
    {
        public static EasyTympDetectorProxy Instance { get; } = new EasyTympDetectorProxy();

        private EasyTympDetectorProxy()
            : base(DeviceModelCode.IM1PM, DeviceModelCode.IM1PN)
        {
        }
    }
}
