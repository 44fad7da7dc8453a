using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Stenger
{
    /// <summary>
    /// The Stenger graph: the Stenger curve and audiograms of the data view model and, while
    /// testing, the running test. A printed graph has no test view model.
    /// </summary>
    public class StengerGraphViewModel : DualToneGraphViewModel<IStengerDataViewModel, INotifyPropertyChanged>
    {
        public StengerGraphViewModel(Earside earside, IStengerDataViewModel dataViewModel, INotifyPropertyChanged testViewModel)
            : base(earside, dataViewModel, testViewModel)
        {
        }
    }
}
