namespace Common.Interfaces.ModuleInterface
{
    /// <summary>What the host hands to a module: its services and its place in the program.</summary>
    public interface IModuleController
    {
        /// <summary>Opens the help at the given topic, e.g. "REM.ProbePairing".</summary>
        void ShowHelp(string topic);
    }
}
