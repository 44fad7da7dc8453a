namespace Common.Interfaces.Symbol
{
    /// <summary>
    /// The kind of graphics a symbol part is drawn with.
    /// </summary>
    public enum SymbolPartType : int
    {
        /// <summary>
        /// Zero is the default of the enum, so an unset part type reads as Undefined.
        /// </summary>
        Undefined = 0,
        Line = 1,
        Ellipse = 2,
        Rectangle = 3,
        Text = 4,
        Path = 5,
    }
}
