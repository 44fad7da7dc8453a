namespace Common.Interfaces.Setup
{
    /// <summary>A top-level settings object, kept in a file of its own by the settings manager.</summary>
    public interface IRootSettings : ISettings
    {
    }
}
