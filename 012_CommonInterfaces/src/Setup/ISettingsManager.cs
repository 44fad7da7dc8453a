using System.Collections.Generic;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup
{
    /// <summary>Loads and saves the settings objects.</summary>
    public interface ISettingsManager
    {
        T GetSetting<T>() where T : class;

        /// <summary>Set after an import: nothing is written to disk any more</summary>
        bool IsReadOnly { get; set; }

        /// <summary>Makes <paramref name="user"/>'s own settings readable</summary>
        void Load(IUser user);

        void Save();

        void SaveSetting<T>(T setting, string fileName = null) where T : class;

        bool Export(string filePath, ModuleId[] moduleIds = null);

        bool Import(string filePath);

        /// <summary>The modules whose settings an export can hold</summary>
        IEnumerable<ModuleId> GetExportModules();
    }
}
