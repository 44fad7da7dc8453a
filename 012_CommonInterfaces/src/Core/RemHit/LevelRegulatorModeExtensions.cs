namespace Common.Interfaces.Core.RemHit
{
    public static class LevelRegulatorModeExtensions
    {
        /// <summary>True for the modes that keep the old output level rather than regulate it (Measure, Passive).</summary>
        public static bool IsPassive(this LevelRegulatorMode mode) => mode == LevelRegulatorMode.Measure || mode == LevelRegulatorMode.Passive;
    }
}
