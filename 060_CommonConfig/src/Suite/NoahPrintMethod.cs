using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.Suite
{
    /// <summary>
    /// Undefined is the value of an unset field. The others are numbered by position, so reordering
    /// changes their numbers.
    /// </summary>
    public enum NoahPrintMethod
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// PrintAndClose
        /// </summary>
        PrintAndClose,
        /// <summary>
        /// PrintAndKeepOpen
        /// </summary>
        PrintAndKeepOpen,
        /// <summary>
        /// OpenTemplateSelector
        /// </summary>
        OpenTemplateSelector,
        /// <summary>
        /// OpenPrintPreview
        /// </summary>
        OpenPrintPreview
    }
}
