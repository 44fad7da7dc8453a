using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    public static class AudStandardExtensions
    {
        /// <summary>The standard's shown name (its short form when asked); null for Undefined</summary>
        public static string ToStandardString(this AudStandard standard, bool shortText)
        {
            return standard == AudStandard.Undefined ? null : standard.Convert(shortText ? "short" : null);
        }
    }
}
