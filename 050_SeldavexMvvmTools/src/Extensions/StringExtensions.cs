/*
 * String helpers for case-insensitive equality and for replacement under a chosen
 * StringComparison.
 */
using System;

namespace Seldavex.MvvmTools.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Compares two strings ordinally, ignoring case</summary>
        public static bool EqualsNoCase(this string text, string other)
        {
            // Two nulls are equal; null and a non-null string are not.
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Replaces every occurrence of <paramref name="oldValue"/>, compared as given</summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            var result = new System.Text.StringBuilder();
            int start = 0, index;
            // The search resumes after each match, so inserted text is never searched again:
            // replacing "a" with "aa" in "aXa" gives "aaXaa".
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            // Appends what follows the last match; with no match the input text is returned as it
            // was.
            return result.Append(text, start, text.Length - start).ToString();
        }
    }
}
