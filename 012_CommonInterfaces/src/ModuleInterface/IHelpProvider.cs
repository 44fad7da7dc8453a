namespace Common.Interfaces.ModuleInterface
{
    /// <summary>
    /// Names the help topic and optional subtopic a module provides.
    /// </summary>
    public interface IHelpProvider
    {
        /// <summary>
        /// The title of the help as defined by the module.
        /// </summary>
        string HelpKey { get; }

        /// <summary>
        /// The extended (lower) title of the help, if any.
        /// </summary>
        string HelpSubKey { get; }
    }
}
