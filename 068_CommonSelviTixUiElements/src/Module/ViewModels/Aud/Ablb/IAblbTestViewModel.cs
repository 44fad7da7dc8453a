using System.ComponentModel;
using Common.Config.TestSettings;
using Common.Interfaces.Core.Aud;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb
{
    /// <summary>
    /// The running ABLB test that the graph follows: the level and sound status of each ear.
    /// </summary>
    public interface IAblbTestViewModel : INotifyPropertyChanged
    {
        int LeftLevel { get; }

        int RightLevel { get; }

        bool SoundStatusLeft { get; }

        bool SoundStatusRight { get; }

        IPatientResponse PatientResponse { get; }

        GeneralSettings GeneralSettings { get; }
    }
}
