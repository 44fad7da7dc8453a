using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Reads options of the form "-name[:value]" (or "/name", "name=value") from a command line
    /// and hands each one to a handler. Values may be quoted; with Separators set, the text is
    /// split at those characters instead of at blanks and needs no leading '-'.
    /// </summary>
    public class CommandLineHelper
    {
        private readonly List<KeyValuePair<string, string>> m_options = new List<KeyValuePair<string, string>>();

        public CommandLineHelper()
        {
        }

        /// <summary>
        /// The options of <paramref name="commandLine"/>, followed by those the program was
        /// started with when <paramref name="withProgramArguments"/> is set.
        /// </summary>
        public CommandLineHelper(string commandLine, bool withProgramArguments)
        {
            Add(commandLine);
            if (withProgramArguments)
                foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
                    AddOption(arg, true);
        }

        /// <summary>Characters that separate the options; null separates them by blanks.</summary>
        public char[] Separators { get; set; }

        /// <summary>The value of the first option called <paramref name="name"/>; null when absent or without value.</summary>
        public string this[string name] => m_options.FirstOrDefault(o => string.Equals(o.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        /// <summary>
        /// Calls <paramref name="handler"/> with the name and value (null when none) of each
        /// option in turn; the first result that is not null ends the parsing and is returned.
        /// </summary>
        public int? Parse(Func<string, string, int?> handler)
        {
            foreach (var option in m_options.ToList())
            {
                var result = handler(option.Key, option.Value);
                if (result.HasValue)
                    return result;
            }
            return null;
        }

        /// <summary>Reads the options of <paramref name="commandLine"/> and parses them.</summary>
        public int? Parse(string commandLine, Func<string, string, int?> handler)
        {
            m_options.Clear();
            Add(commandLine);
            return Parse(handler);
        }

        private void Add(string commandLine)
        {
            foreach (var token in Split(commandLine))
                AddOption(token, Separators == null);
        }

        private void AddOption(string token, bool needsPrefix)
        {
            token = token.Trim();
            bool hasPrefix = token.StartsWith("-") || token.StartsWith("/");
            if (hasPrefix)
                token = token.Substring(1);
            else if (needsPrefix)
                return;

            int end = token.IndexOfAny(new[] { ':', '=' });
            string name = (end < 0 ? token : token.Substring(0, end)).Trim();
            string value = end < 0 ? null : Unquote(token.Substring(end + 1).Trim());
            if (name.Length > 0)
                m_options.Add(new KeyValuePair<string, string>(name, value));
        }

        private static string Unquote(string text) =>
            text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;

        /// <summary>Splits at the separators (blanks when none are set) outside double quotes.</summary>
        private IEnumerable<string> Split(string text)
        {
            if (string.IsNullOrEmpty(text))
                yield break;
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                    quoted = !quoted;
                if (!quoted && (Separators?.Contains(c) ?? char.IsWhiteSpace(c)))
                {
                    if (current.ToString().Trim().Length > 0)
                        yield return current.ToString();
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
                yield return current.ToString();
        }
    }
}
