using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools;
using Newtonsoft.Json;

namespace Common.Interfaces.Symbol
{
    #region interface ISymbol

    /// <summary>
    /// The symbol defines the graphics shown on screen.
    /// It is defined by 1-n parts.
    /// </summary>
    public interface ISymbol : ICloneable, INotifyPropertyChanged
    {
        #region methods

        /// <summary>
        /// Create a visible ui element to be used in the system
        /// </summary>
        /// <param name="overrideColor">Optional override color for the element</param>
        /// <param name="size">Optional override size of the element</param>
        /// <param name="backgroundColor">The background color the symbol has to fit into</param>
        /// <returns></returns>
        UIElement CreateUiElement(Color? overrideColor = default(Color?), double? size = default(double?), Color? backgroundColor = default(Color?));

        #endregion

        #region properties

        /// <summary>
        /// Getter and setter of symbol parts list of ISymbolPart.
        /// Returns symbol parts list of ISymbolPart
        /// </summary>
        IList<Common.Interfaces.Symbol.ISymbolPart> Parts { get; set; }

        /// <summary>
        /// Defines the border- and background-color of the symbol
        /// </summary>
        Color LineColor { get; set; }

        /// <summary>
        /// The stroke thickness defines the border width
        /// </summary>
        double? StrokeThickness { get; set; }

        /// <summary>
        /// Horizontal alignment of the symbol
        /// </summary>
        HorizontalAlignment? HorizontalAlignment { get; set; }

        /// <summary>
        /// Defines the pattern used to draw the symbol
        /// </summary>
        IList<double> StrokeDashArray { get; set; }

        /// <summary>
        /// Defines a group of parts. If parts with same Overlap-Groups overlap, they get drawn bevor other overlapping parts.
        /// </summary>
        int? OverlapGroup { get; set; }

        /// <summary>
        /// Defines a, in the part defined, drawing order of overlapping parts of the same Overlap-Group
        /// </summary>
        int? OverlapOrder { get; set; }

        #endregion
    }

    #endregion
}
