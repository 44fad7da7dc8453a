using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Converters;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Common.Interfaces.Symbol
{
    /// <summary>
    /// The contract for a symbol set
    /// </summary>
    public interface ISymbolSet
    {
        #region properties

        /// <summary>
        /// Getter of file path.
        /// Returns the file path and name of the symbol set.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Getter and setter of name of the symbol set.
        /// Returns the name of the symbol set.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Getter and setter of culture code for the symbol set.
        /// Returns the culture code for the symbol set or an empty sprting when no name is provided.
        /// </summary>
        string Culture { get; set; }

        /// <summary>
        /// Getter of priority of the symbol set.
        /// Returns the priority of the symbol set as a integer value.
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Getter of flag indicating if the set supports BigCore3 styles.
        /// Returns the flag as a nullable boolean. True if supports BC3 styles, otherwise false.
        /// Null if flag is undefined within the file.
        /// </summary>
        bool? SupportBcStyles { get; }

        /// <summary>
        /// Getter of both color.
        /// Returns the both color  defined by the struct Color.
        /// </summary>
        Color? BothColor { get; }

        /// <summary>
        /// Getter of all symbols.
        /// Returns all available symbol defined by an dictionary.
        /// </summary>
        IDictionary<SymbolKey, ISymbol> Symbols { get; }

        #endregion
    }
}
