/*
 * Factory the host calls to get a new ImpModule bound to the given module controller.
 */
using Common.Interfaces.ModuleInterface;
using Common.SettingsUi;

namespace Modules.ImpModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new ImpModule(moduleController);
        }
    }
}
