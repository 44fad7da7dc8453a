/*
 * Gives the host a new VoModule built on the controller it passes in.
 */
using Common.Interfaces.ModuleInterface;

namespace Modules.VoModule
{
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new VoModule(moduleController);
        }
    }
}
