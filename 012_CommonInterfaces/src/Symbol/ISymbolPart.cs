using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Converters;
using Newtonsoft.Json;

namespace Common.Interfaces.Symbol
{
    /// <summary>
    /// The contract for a separate symbol part
    /// </summary>
    public interface ISymbolPart : INotifyPropertyChanged, ICloneable
    {
        #region methods

        /// <summary>
        /// Create a graphical symbol part
        /// </summary>
        /// <param name="baseColor">Base color of symbol set</param>
        /// <param name="overrideColor">Optional - if given overrides the base color</param>
        /// <returns>graphics element as UIElement</returns>
        System.Windows.UIElement CreatePart(Color baseColor, Color? overrideColor);

        #endregion

        #region properties

        /// <summary>
        /// Getter of symbol part type.
        /// Returns the assigned symbol part type as type SymbolPartType.
        /// </summary>
        SymbolPartType Type { get; }

        /// <summary>
        /// Getter and setter of the individual symbol part color.
        /// Returns the individual assigned symbol part color of the defined struct Color.
        /// Returns null if symbol part has not individual color.
        /// </summary>
        Color? Color { get; set; }

        /// <summary>
        /// Getter of symbol part size.
        /// Returns the assigned symbol part size of the type Size defined by the struct Size.
        /// </summary>
        Size? Size { get; }

        #endregion
    }
}
