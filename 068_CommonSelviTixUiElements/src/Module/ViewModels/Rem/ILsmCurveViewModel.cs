using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>A live speech map curve whose kind (LTAS, peaks) and percentile range can be switched.</summary>
    public interface ILsmCurveViewModel : IRemCurveViewModel
    {
        LsmCurveType LsmCurveType { get; set; }

        bool IsRangeShown { get; set; }
    }
}
