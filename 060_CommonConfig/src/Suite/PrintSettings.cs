/*
 * Keeps the print-template choices, a global default plus one per module, and the print editor's
 * layout state: margin, window placement, zoom, grid and paper type. All members are plain
 * auto-properties, so none of them goes through SetProperty.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Config.Attributes;
using AccessLevel = Common.Interfaces.Enums.AccessLevel;
using AccessRight = Common.Interfaces.Setup.SettingFlags;
using SettingType = Common.Interfaces.Enums.ModuleId;

namespace Common.Config.Suite
{
    [AccessLevel(AccessLevel.Restricted, false)]
    [SettingFlags(AccessRight.LocalConfig)]
    public class PrintSettings : RootSettings
    {
        #region Properties

        public string GlobalDefaultPrintTemplate { get; set; }
        public Dictionary<SettingType, string> ModuleDefaultPrintTemplates { get; set; } = new Dictionary<SettingType, string>();
        [DoNotShow]
        public Thickness? EditorPageMargin { get; set; } = null;
        [DoNotShow]
        public WindowsPosition EditorWindowPosition { get; set; } = new WindowsPosition { Position = new Rect(340, 15, 900, 970) };
        [DoNotShow]
        public double EditorWindowZoom { get; set; } = 0.75;
        [DoNotShow]
        public int EditorGrid { get; set; } = 5;
        [DoNotShow]
        public string DefaultPaperType { get; set; }
        /// <summary>
        /// Text runs with filled-in placeholders are printed semi-bold.
        /// </summary>
        public bool BoldMacros { get; set; }

        #endregion Properties
    }
}
