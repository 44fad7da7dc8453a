using System;
using System.ComponentModel;
using System.Windows.Media;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Converters;
using Microsoft.Win32;

namespace Common.Interfaces.Symbol
{
    /// <summary>
    /// Provides the contract for a closed system 
    /// symbol part creator
    /// </summary>
    public interface IClosedSymbolPart : ISymbolPart, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Getter and setter of fill color as nullable type defined by Color struct.
        /// Returns a not necessary defined fill color.
        /// Null if this parameter is not defined
        /// </summary>
        Color? FillColor { get; set; }
    }
}
