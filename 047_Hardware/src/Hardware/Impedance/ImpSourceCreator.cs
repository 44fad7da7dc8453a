/*
 * Implements IImpSourceCreator by reporting MT10ImpSource's name and constructing MT10ImpSource
 * instances on request.
 */
using Common.Interfaces.Core.Impedance;
using Hardware.Impedance.MT10;


namespace Hardware.Impedance
{
    public class ImpSourceCreator : IImpSourceCreator
    {
        public string Name => MT10ImpSource.TympName;

        public IImpSource CreateImpSource()
        {
            // Each call builds a new instance; nothing is cached.
            return new MT10ImpSource();
        }
    }
}
