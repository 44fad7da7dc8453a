using Peldador.Gen2.Core.Interfaces;

namespace Peldador.Gen2.PortableMEA.Interfaces
{
    /// <summary>
    /// A portable MEA device as the factory hands it out: it connects and then offers its
    /// features (<see cref="IDeviceInfo" />, <see cref="IDataTransfer" />, ...) through
    /// <see cref="IFeaturesCollection" />.
    /// </summary>
    public interface IPortableMEADevice : IPortableMEAConnectionHandler, IFeaturesCollection
    {
    }
}
