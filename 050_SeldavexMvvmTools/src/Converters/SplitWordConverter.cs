using System.Text.RegularExpressions;

namespace Seldavex.MvvmTools.Converters
{
    public static class SplitWordConverter
    {
        /// <summary>
        /// Makes words of an identifier: "ResponseTimeout_Desc" gives "Response Timeout Desc".
        /// </summary>
        public static string Split(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            string words = Regex.Replace(name.Replace('_', ' '), "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            return Regex.Replace(words, " +", " ").Trim();
        }
    }
}
