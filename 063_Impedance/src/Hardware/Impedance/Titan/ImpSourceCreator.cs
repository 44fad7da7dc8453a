/*
 * Factory that gives the Titan source name and builds a new TitanImpSource each time
 * CreateImpSource is called.
 */
using Common.Interfaces.Core.Impedance;
using Hardware.Impedance.Titan;

namespace Hardware.Impedance
{
    class ImpSourceCreator : IImpSourceCreator
    {
        #region IImpSourceCreator

        public string Name { get { return TitanImpSource.TympName; } }

        public IImpSource CreateImpSource()
        {
            return new TitanImpSource();
        }

        #endregion
    }
}
