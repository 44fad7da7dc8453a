/*
 * Creates a new Real-Ear Measurement module for the controller on each call.
 */
using Common.Interfaces.ModuleInterface;

namespace Modules.RemModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new RemModule(moduleController);
        }
    }
}
