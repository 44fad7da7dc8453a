using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.Config.Suite
{
    /// <summary>
    /// The commands bound to keys, one map for key presses and one for key releases.
    /// </summary>
    public class KeyMap
    {
        public Dictionary<KeyEvent, Commands> DownMap { get; set; } = new Dictionary<KeyEvent, Commands>();

        public Dictionary<KeyEvent, Commands> UpMap { get; set; } = new Dictionary<KeyEvent, Commands>();

        public bool IsEmpty => (DownMap == null || DownMap.Count == 0) && (UpMap == null || UpMap.Count == 0);

        /// <summary>Adds the bindings of <paramref name="keyMap"/>, replacing those of the same keys</summary>
        public void MergeFrom(KeyMap keyMap)
        {
            if (keyMap?.DownMap != null)
                foreach (var pair in keyMap.DownMap)
                    DownMap[pair.Key] = pair.Value;
            if (keyMap?.UpMap != null)
                foreach (var pair in keyMap.UpMap)
                    UpMap[pair.Key] = pair.Value;
        }
    }
}
