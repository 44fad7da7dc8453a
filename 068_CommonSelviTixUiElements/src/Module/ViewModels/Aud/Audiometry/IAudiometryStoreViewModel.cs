using System.Windows;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry
{
    /// <summary>
    /// Stores and deletes the points that the user sets on an audiogram graph; a point's X is the
    /// frequency [Hz] and its Y the level [dB HL].
    /// </summary>
    public interface IAudiometryStoreViewModel
    {
        void StorePoint(Point point, Earside earside, bool needControlToBeDown = false);

        bool CanDeletePoint(Point point, Earside earside);

        void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false);
    }
}
