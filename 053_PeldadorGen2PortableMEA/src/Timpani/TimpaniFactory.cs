using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Devices;

namespace Peldador.Gen2.PortableMEA.Timpani.Devices
{
    /// <summary>
    /// Creates Timpani devices (IM1PA) and docking stations (IM1PB), each with its own USB
    /// device manager.
    /// </summary>
    public class TimpaniFactory : USBPortableMEAFactory
    {
        /// <summary>
        /// The API version of the protocol revision this code reads ("2.7" gives 7).
        /// </summary>
        private static readonly int[] s_apiVersions = { 7 };

        public static TimpaniFactory Instance { get; } = new TimpaniFactory();

        private TimpaniFactory()
            : base(DeviceModelCode.IM1PA, DeviceModelCode.IM1PB, s_apiVersions)
        {
        }
    }
}
