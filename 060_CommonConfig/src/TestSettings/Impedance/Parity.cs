using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Impedance
{
    /// <summary>
    /// Parity
    /// </summary>
    public enum Parity
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// No parity
        /// </summary>
        Eight_Bits_No_Parity,
        /// <summary>
        /// Odd parity, 7 data bits
        /// </summary>
        Seven_Bits_Odd_Parity, 
        /// <summary>
        /// Even parity, 7 data bits
        /// </summary>
        Seven_Bits_Eveb_Parity,
        /// <summary>
        /// SPC parity, 7 data bits
        /// </summary>
        Seven_Bits_SPC_Parity,
    }
}
