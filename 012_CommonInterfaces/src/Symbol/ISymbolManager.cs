using System.Collections.Generic;
using System.ComponentModel;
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
    /// Provides the contract for a symbol set manager.
    /// </summary>
    public interface ISymbolManager : INotifyPropertyChanged
    {
        #region properties

        /// <summary>
        /// Settings exposes the stored selection as plain values, while the manager resolves them
        /// into live symbol sets and symbols.
        /// </summary>
        ISymbolManagerSettings Settings { get; }

        /// <summary>
        /// Getter and setter current symbol set.
        /// Returns the assigned current symbol set.
        /// Maximum one set can be selected, no set can be null.
        /// </summary>
        ISymbolSet CurrentSymbolSet { get; set; }

        /// <summary>
        /// Getter of all symbol sets.
        /// Returns all available symbol sets in a list.
        /// Null if no symbol set is available.
        /// </summary>
        List<ISymbolSet> SymbolSets { get; }

        /// <summary>
        /// Getter and setter of the default symbol size for scalable symbols.
        /// Returns the assigned default symbol size.
        /// Null if default symbol size is not assigned.
        /// </summary>
        double? DefaultSymbolSize { get; set; }

        /// <summary>
        /// Indicates if BigCore 3 style symols are used, or not:
        /// none - means a classical style using
        /// unconnected entities
        /// dotted lines are only visible at their contact points to another symbol at the same
        /// 'side' ?! In case there is no contact point dotted lines are not visualized as a whole
        /// solid - means a full BC3 style of all dotted lines get connected and will be
        /// paint with the same solid line type
        /// default; this is the setting used by the render thread to render a symbol
        /// for the curve (REAR, REAG, REIG, Psychoacoustic Curve (REIG raw, REAG raw, maskings),
        /// they paint a symbol default, in any case, (same symbol for unconnected lines)
        /// </summary>

        BcSymbolLineTypes? BcSymbolLineType { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Get the symbol interface described by the symbol key
        /// </summary>
        /// <param name="symbolKey"></param>
        /// <returns></returns>
        ISymbol GetSymbol(SymbolKey symbolKey);

        /// <summary>
        /// Get the symbol interface described by the symbol key and returns the symbol that is the source
        /// of the provided key if the keys are different
        /// </summary>
        /// <param name="symbolKey"></param>
        /// <param name="newKey"></param>
        /// <returns></returns>
        ISymbol GetSymbol(SymbolKey symbolKey, out SymbolKey newKey);

        /// <summary>
        /// Get a fully configured symbol UI element for a symbol specified by a key.
        /// </summary>
        /// <param name="symbolKey">The symbol key describing the symbol required</param>
        /// <param name="overrideColor">Optional - when set overrides the color specified in the symbol</param>
        /// <param name="symbolSize">Optional - when set will override the default size specified in the symbol</param>
        /// <param name="createIfNotFound">if key is undefined symbol...or symbol is missing for whatever reason, then create a symbol should it be true</param>
        /// <returns>Element to be added to the UI</returns>
        UIElement GetSymbolUI(
            SymbolKey symbolKey,
            Color? overrideColor = default(Color?),
            double? symbolSize = default(double?),
            bool createIfNotFound = true);

        #endregion
    }

    /// <summary>
    /// The contract for settings for a <see cref="ISymbolManager"/>
    /// </summary>
    public interface ISymbolManagerSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The selected symbol set is stored here as a string, so it must match how a set is looked
        /// up when settings are loaded again.
        /// </summary>
        string SymbolSet { get; set; }

        /// <summary>
        /// Indicates if BigCore 3 style symols are used, or not:
        /// none - means a classical style using unconnected entities
        /// dotted lines are only visible at their contact points to another symbol at the same
        /// 'side' ?! In case there is no contact point dotted lines are not visualized as a whole
        /// solid - means a full BC3 style of all dotted lines get connected and will be
        /// paint with the same solid line type default; this is the setting used
        /// by the render thread to render a symbol for the curve (REAR, REAG, REIG,
        /// Psychoacoustic Curve (REIG raw, REAG raw, maskings), they paint a symbol default,
        /// in any case, (same symbol for unconnected lines)
        /// </summary>
        BcSymbolLineTypes BcSymbolLineType { get; set; }
    }
}
