namespace Common.Interfaces.Setup
{
    /// <summary>Loads and saves the settings objects.</summary>
    public interface ISettingsManager
    {
        T GetSetting<T>() where T : class;
    }
}
