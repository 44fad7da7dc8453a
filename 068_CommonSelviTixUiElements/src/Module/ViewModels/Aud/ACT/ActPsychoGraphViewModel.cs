using System.Collections.Generic;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.ACT
{
    /// <summary>
    /// The psychometric function of an ACT run: the fitted S-curve (contrast level, share heard), the
    /// score on it and the share heard at each presented contrast level.
    /// </summary>
    public class ActPsychoGraphViewModel : PropertyChangeHelper
    {
        public ActPsychoGraphViewModel(IList<Point> sCurve, double actScore, IList<Point> responses)
        {
            SCurve = sCurve;
            ActScore = actScore;
            Responses = responses;
        }

        public IList<Point> SCurve { get; }

        public double ActScore { get; }

        public IList<Point> Responses { get; }
    }
}
