/*
 * Extends a legend item with a settable list of UI elements that serve as audiometry symbols.
 */
using Common.SelviTixUiElements.Module.ViewModels.Common;
using System.Collections.Generic;
using System.Windows;

namespace Common.Print.Model.Aud.Audiometry
{
    public class AudiometryLegendLineModel : LegendItemViewModel
    {
        /// <summary>
        /// Passes the curve to the base legend item unchanged; the symbols are assigned separately.
        /// </summary>
        public AudiometryLegendLineModel(ICurveViewModel curveViewModel)
            : base(curveViewModel)
        {
        }


        /// <summary>
        /// Symbols For audiometry
        /// </summary>
        public IList<UIElement> AudioSymbols { get; set; }
    }
}
