/*
 * Legend entry that keeps a typed reference to its word recognition curve, while the base legend
 * receives the same curve and the optional commands.
 */
using Common.SelviTixUiElements.Module.ViewModels.Aud.Speech;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    /// <summary>
    /// The legend entry of a word recognition curve.
    /// </summary>
    public class WordRecognitionLegendViewModel : BaseLegendViewModel
    {
        /// <summary>
        /// The commands default to null and are passed to the base unchanged.
        /// </summary>
        public WordRecognitionLegendViewModel(WordRecognitionCurveViewModel wordRecognitionCurveViewModel, ILegendCommands commands = null)
            : base(wordRecognitionCurveViewModel, commands)
        {
            WordRecognitionCurveViewModel = wordRecognitionCurveViewModel;
        }

        /// <summary>
        /// The same curve object that was given to the constructor, typed as a word recognition
        /// curve.
        /// </summary>
        public WordRecognitionCurveViewModel WordRecognitionCurveViewModel { get; }
    }
}
