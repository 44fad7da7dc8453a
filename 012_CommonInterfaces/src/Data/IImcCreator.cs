/*
 * Builds Imc server wrappers, returned as objects, from a module controller, with or without an
 * Imc client.
 */
using Common.Interfaces.ModuleInterface;

namespace Common.Interfaces.Data
{
    public interface IImcCreator
    {
        object CreateImcServerWrapper(object imcClient, IModuleController moduleController);
        object CreateStandaloneImcServerWrapper(IModuleController moduleController);
    }
}
