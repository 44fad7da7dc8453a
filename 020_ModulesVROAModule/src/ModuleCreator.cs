using Common.Interfaces.ModuleInterface;

namespace Modules.VROAModule
{
    /// <summary>
    /// Class used to create module object for VROAModule.
    /// </summary>
    public class ModuleCreator : IModuleCreator
    {
        /// <summary>
        /// Creates and returns the new VROAModule object with the given
        /// module controller.
        /// </summary>
        /// <param name="moduleController">Module controller for the new module</param>
        /// <returns>New VROAModule object</returns>
        public IModule CreateModule(IModuleController moduleController)
        {
            // Each call builds a separate VROAModule bound to the controller passed in; nothing is
            // cached, so the host owns the returned module's lifetime.
            return new VROAModule(moduleController);
        }
    }
}
