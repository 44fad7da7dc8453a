using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>The graph of one ear of a HIT test.</summary>
    public interface IHitGraphViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; set; }

        IHitDataViewModel DataViewModel { get; }

        HitCurveType CurveTypeUnits { get; set; }

        int MaxFrequency { get; set; }
    }
}
