/*
 * Creates EasyTymp impedance sources, using the source's tymp name as both identifier and display
 * name.
 */
using Common.Interfaces.Core.Impedance;
using Hardware.Impedance.EasyTymp;

namespace Hardware.Impedance.EasyTymp
{
    internal class ImpSourceCreator : IImpSourceCreator
    {
        public string Id => EasyTympImpSource.TympName;
        public string Name => EasyTympImpSource.TympName;
        public IImpSource CreateImpSource()
        {
            // Each call builds a new instance rather than reusing one.
            return new EasyTympImpSource();
        }
    }
}
