using System.ComponentModel;
using Common.Data.Aud.ACT;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.ACT
{
    /// <summary>
    /// The ACT results that the graphs show: the current curve of presented contrast levels.
    /// </summary>
    public interface IActDataViewModel : INotifyPropertyChanged
    {
        ActCurveData ActCurveData { get; }
    }
}
