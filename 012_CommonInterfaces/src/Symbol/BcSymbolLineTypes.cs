namespace Common.Interfaces.Symbol
{
    /// <summary>
    /// The line types used to connect symbols.
    /// </summary>
    public enum BcSymbolLineTypes : int
    {
        /// <summary>
        /// Zero is the default of the enum, so an unset value reads as Default.
        /// </summary>
        Default = 0,
        Unconnected = 1,
        Dotted = 2,
        Solid = 3,
    }
}
