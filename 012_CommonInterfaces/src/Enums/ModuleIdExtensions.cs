namespace Common.Interfaces.Enums
{
    public static class ModuleIdExtensions
    {
        /// <summary>
        /// True for a module that keeps the data of both ears in one session (stored as
        /// <see cref="Earside.Both"/>); false for the modules with a session per ear (REM, live
        /// speech map, immittance, hearing instrument test).
        /// </summary>
        public static bool IsSingleSessionPerEarside(this ModuleId moduleId) =>
            moduleId != ModuleId.Rem && moduleId != ModuleId.Lsm && moduleId != ModuleId.Impedance && moduleId != ModuleId.Hit;
    }
}
