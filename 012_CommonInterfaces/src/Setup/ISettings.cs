namespace Common.Interfaces.Setup
{
    /// <summary>A settings object.</summary>
    public interface ISettings
    {
    }
}
