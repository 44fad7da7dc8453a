/*
 * Legend entry that keeps a typed reference to its audiogram curve, while the base legend receives
 * the same curve and the optional commands.
 */
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// The legend entry of an audiogram curve.
    /// </summary>
    public class AudiogramLegendViewModel : BaseLegendViewModel
    {
        /// <summary>
        /// The commands default to null and are passed to the base unchanged.
        /// </summary>
        public AudiogramLegendViewModel(AudiogramCurveViewModel audiogramCurveViewModel, ILegendCommands commands = null)
            : base(audiogramCurveViewModel, commands)
        {
            AudiogramCurveViewModel = audiogramCurveViewModel;
        }

        /// <summary>
        /// The same curve object that was given to the constructor, typed as an audiogram curve.
        /// </summary>
        public AudiogramCurveViewModel AudiogramCurveViewModel { get; }
    }
}
