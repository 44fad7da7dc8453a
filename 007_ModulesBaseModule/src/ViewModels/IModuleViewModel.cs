using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Interfaces;
using System.ComponentModel;

namespace Modules.BaseModule.ViewModels
{
    public interface IModuleViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// ModuleController is used to communicate with the running instance of SA2 of which a part, this module is
        /// </summary>
        IModuleController ModuleController { get; }
        /// <summary>
        /// The earside controller is being used to communicate with a SA2 module, for a given earside
        /// </summary>
        IEarsideController EarsideController { get; }
        /// <summary>
        /// The ear this view model is showing. It can be set, unlike the controllers.
        /// </summary>
        Earside Earside { get; set; }
        /// <summary>
        /// Read-only, so views can only read whether setup is shown.
        /// </summary>
        bool IsShowingSetup { get; }

    }
}
