namespace Common.Interfaces.ModuleInterface
{
    /// <summary>Found by the host in a module assembly; creates the module.</summary>
    public interface IModuleCreator
    {
        IModule CreateModule(IModuleController moduleController);
    }
}
