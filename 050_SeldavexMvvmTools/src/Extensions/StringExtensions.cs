using System;

namespace Seldavex.MvvmTools.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Compares two strings ordinally, ignoring case</summary>
        public static bool EqualsNoCase(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
