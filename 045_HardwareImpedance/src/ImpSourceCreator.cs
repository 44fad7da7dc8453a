namespace Hardware.Impedance
{
    using Hardware.Impedance.EasyTymp;
    using Common.Interfaces.Core.Impedance;

    /// <summary>
    /// Creates the EasyTymp impedance source; Id and Name both use its name.
    /// </summary>
    public class ImpSourceCreator : IImpSourceCreator
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get { return EasyTympImpSource.TympName; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return EasyTympImpSource.TympName; }
        }

        /// <summary>
        /// Creates the imp source.
        /// </summary>
        /// <returns>IImpSource.</returns>
        public IImpSource CreateImpSource()
        {
            return new EasyTympImpSource();
        }
    }
}
