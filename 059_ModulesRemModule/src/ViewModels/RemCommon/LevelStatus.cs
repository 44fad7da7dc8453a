namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// This sets how a test shows its level. MpoTestViewModel always reports Hidden.
    /// </summary>
    public enum LevelStatus
    {
        Undefined,
        Hidden,
        DB,
        Percentage
    }
}
