using Common.Interfaces.Enums;
using Noah.Common;
using NoahData;

namespace Noah.Converters
{
    internal static class DataSetConverter
    {
        /// <summary>
        /// The data format a new action of the module is written in: the one Noah prefers for it,
        /// else the format every Noah reads.
        /// </summary>
        public static short GetCompatibleFormat(ModuleId moduleId)
        {
            var formats = NoahDatabase.Current?.NoahHelper.PreferredDataFormats;
            return formats != null && formats.TryGetValue(moduleId, out short format) ? format : moduleId.ToNoahFormat(true);
        }
    }
}
