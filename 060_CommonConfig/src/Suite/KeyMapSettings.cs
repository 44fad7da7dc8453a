/*
 * Holds keyboard mappings on three levels, one general map plus maps keyed by module and by test,
 * and reads and writes them as JSON. Constructing with load true fills the instance at once by
 * trying three files in order and stopping at the first that loads. Save always writes the
 * encrypted file in the common settings folder, which is also the first file Load tries.
 */
using System.Collections.Generic;
using System.IO;

using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;

using Seldavex.MvvmTools;

using Newtonsoft.Json;

namespace Common.Config.Suite
{
    public class KeyMapSettings : Settings
    {
        #region Fields

        private KeyMap m_generalKeyMap = new KeyMap();
        private Dictionary<ModuleId, KeyMap> m_moduleKeyMaps = new Dictionary<ModuleId, KeyMap>();
        private Dictionary<TestId, KeyMap> m_testKeyMaps = new Dictionary<TestId, KeyMap>();

        #endregion Fields
        #region Constructors

        /// <summary>
        /// With load false the instance keeps its empty initial maps and no file is read.
        /// </summary>
        public KeyMapSettings(bool load = true)
        {
            if (load)
            {
                Load();
            }
        }

        #endregion Constructors
        #region Properties

        public KeyMap GeneralKeyMap
        {
            get => m_generalKeyMap;
            set => SetProperty(value, ref m_generalKeyMap);
        }

        public Dictionary<ModuleId, KeyMap> ModuleKeyMaps
        {
            get => m_moduleKeyMaps;
            set => SetProperty(value, ref m_moduleKeyMaps);
        }

        public Dictionary<TestId, KeyMap> TestKeyMaps
        {
            get => m_testKeyMaps;
            set => SetProperty(value, ref m_testKeyMaps);
        }

        /// <summary>
        /// Any dictionary entry makes this false, even one whose KeyMap is itself empty; only the
        /// general map is checked for content.
        /// </summary>
        public bool IsEmpty => m_generalKeyMap.IsEmpty && m_moduleKeyMaps.Count == 0 && m_testKeyMaps.Count == 0;

        #endregion Properties
        #region Methods

        public void Load()
        {
            bool LoadFile(string path, bool encrypted)
            {
                try
                {
                    return JsonTools.Load(this, path, (encrypted ? JsonTools.Flags.Encrypted : JsonTools.Flags.None) | JsonTools.Flags.ThrowException);
                }
                // A load that fails without an exception, a missing file, falls through to the next
                // candidate without a warning box.
                catch (System.Exception e)
                {
                    SuiteProps.WarningMessageBox(e.Message + "\n\n" + path);
                }
                return false;
            }

            // The order is encrypted KeyMap.cjson in the common path, then plain KeyMap.json
            // there, then plain KeyMap.json in the protected path; each later file is read only if
            // the earlier one returned false or threw.
            string jsonFilePath = Path.Combine(SuiteProps.Configuration.CommonSettingsPath, "KeyMap.cjson");
            if (LoadFile(jsonFilePath, true))
            {
                return;
            }
            jsonFilePath = Path.Combine(SuiteProps.Configuration.CommonSettingsPath, "KeyMap.json");
            if (LoadFile(jsonFilePath, false))
            {
                return;
            }
            jsonFilePath = Path.Combine(SuiteProps.Configuration.ProtectedSettingsPath, "KeyMap.json");
            // The result of the last attempt is ignored, so if all three fail the instance keeps
            // whatever values it already held.
            LoadFile(jsonFilePath, false);
        }

        public void Save()
        {
            /*  Don't allow any changes to this file and will use encryption. */
            JsonTools.Save(this, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, "KeyMap.cjson"), JsonTools.Flags.Encrypted);
        }

        #endregion Methods
    }
}
