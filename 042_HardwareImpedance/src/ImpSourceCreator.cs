/*
 * Factory that builds the MT10v2 impedance source and reports the same name the source exposes as
 * TympName.
 */
using Common.Interfaces.Core.Impedance;
using Hardware.Impedance.MT10v2;

namespace Hardware.Impedance
{
    public class ImpSourceCreator : IImpSourceCreator
    {
        public string Name { get { return (MT10v2ImpSource.TympName);} }

        public IImpSource CreateImpSource()
        {
            return new MT10v2ImpSource();
        }
    }
}
