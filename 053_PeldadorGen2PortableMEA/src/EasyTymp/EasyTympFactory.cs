using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Devices;

namespace Peldador.Gen2.PortableMEA.EasyTymp.Devices
{
    /// <summary>
    /// Creates EasyTymp devices (IM1PM) and docking stations (IM1PN), each with its own USB
    /// device manager.
    /// </summary>
    public class EasyTympFactory : USBPortableMEAFactory
    {
        /// <summary>
        /// The API version of the protocol revision this code reads ("2.7" gives 7).
        /// </summary>
        private static readonly int[] s_apiVersions = { 7 };

        public static EasyTympFactory Instance { get; } = new EasyTympFactory();

        private EasyTympFactory()
            : base(DeviceModelCode.IM1PM, DeviceModelCode.IM1PN, s_apiVersions)
        {
        }
    }
}
