using Common.Interfaces.ModuleInterface;

namespace Modules.AudModule
{
    /// <summary>
    /// Creates the audiometer module for the host.
    /// </summary>
    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new AudModule(moduleController);
        }
    }
}
