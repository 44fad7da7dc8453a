/*
 * Creates an LsmModule bound to the given module controller, for the IModuleCreator interface.
 */
using Common.Interfaces.ModuleInterface;

namespace Modules.LsmModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new LsmModule(moduleController);
        }
    }
}
