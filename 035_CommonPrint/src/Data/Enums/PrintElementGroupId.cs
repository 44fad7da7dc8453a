using System;
using Common.Interfaces.Enums;

namespace Common.Print.Data.Enums
{
    /// <summary>
    /// The group of a print element: a module's name for the elements that show that module's data;
    /// other groups ("General", "Header") are no module.
    /// </summary>
    public static class PrintElementGroupId
    {
        public const string Aud = nameof(ModuleId.Aud);
        public const string Hit = nameof(ModuleId.Hit);
        public const string Imp = nameof(ModuleId.Impedance);
        public const string Rem = nameof(ModuleId.Rem);
        public const string VROA = nameof(ModuleId.VROA);

        /// <summary>True when the group id names a module</summary>
        public static bool IsModuleId(this string groupId) => groupId.ToModuleId() != ModuleId.None;

        /// <summary>The module the group id names; None for any other group</summary>
        public static ModuleId ToModuleId(this string groupId) =>
            Enum.TryParse(groupId, out ModuleId moduleId) && Enum.IsDefined(typeof(ModuleId), moduleId) ? moduleId : ModuleId.None;
    }
}
