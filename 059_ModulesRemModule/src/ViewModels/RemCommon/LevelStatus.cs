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
        Percentage,
        // A level in dB that has no target of its own (live speech).
        LevelWithNoTarget
    }

    public static class LevelStatusExtensions
    {
        public static bool IsPercent(this LevelStatus status) => status == LevelStatus.Percentage;
    }
}
