using System.ComponentModel;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.ACT
{
    /// <summary>
    /// The running ACT test that the graph follows: the contrast level presented now and the score.
    /// </summary>
    public interface IActTestViewModel : INotifyPropertyChanged
    {
        int ContrastLevel { get; }

        double? ActScore { get; }
    }
}
