using Common.Interfaces.Setup;
using Common.Interfaces.Enums;

namespace Common.Config.Attributes
{
    /// <summary>
    /// SettingFlagsAttribute
    /// </summary>
    public class SettingFlagsAttribute : System.Attribute
    {
        /// <summary>
        /// Flags
        /// </summary>
        public SettingFlags Flags;
        /// <summary>
        /// ModuleId
        /// </summary>
        public ModuleId ModuleId;

        /// <summary>
        /// SettingFlagsAttribute
        /// </summary>
        /// <param name="flags"></param>
        public SettingFlagsAttribute(SettingFlags flags)
        {
            // ModuleId keeps its default value here, and Flags are stored exactly as given.
            this.Flags = flags;
        }

        /// <summary>
        /// SettingFlagsAttribute
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="flags"></param>
        public SettingFlagsAttribute(ModuleId moduleId, SettingFlags flags = SettingFlags.None)
        {
            ModuleId = moduleId;
            Flags = flags;
            // Any module other than None forces Module on, even when the flags passed leave it
            // out.
            if (moduleId != ModuleId.None)
                Flags |= SettingFlags.Module;
        }
    }
}
