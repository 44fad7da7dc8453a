using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A test whose curve the user edits point by point on the graph (e.g. the RECD).
    /// </summary>
    public interface IRemDataEdit
    {
        bool IsInEditMode { get; set; }

        void StorePoint(Earside earside, int frequency, double level);

        void DeletePoint(Earside earside, int frequency);
    }
}
