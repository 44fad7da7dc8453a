using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// Represents a simple, in-memory representation of an INI file designed for parsing
    /// and storing settings at runtime. Functions as a static, 
    /// read-only database.
    /// </summary>
    internal class IniDB
    {
        // Dictionary structure: Key = Section Name, Value = Dictionary of Key-Value pairs
        private readonly Dictionary<string, Dictionary<string, string>> m_data;

        /// <summary>
        /// Initializes a new instance of the IniDB class with pre-parsed data.
        /// This constructor is for internal creation only.
        /// </summary>
        /// <param name="parsedData">The dictionary structure containing all sections and key-value pairs.</param>
        private IniDB(Dictionary<string, Dictionary<string, string>> parsedData)
        {
            // Keeps the given dictionary as is; the instance exposes only read methods.
            m_data = parsedData;
        }

        /// <summary>
        /// Loads and parses an INI file from an embedded resource.
        /// </summary>
        /// <param name="resourceName">The fully qualified name of the embedded resource.</param>
        /// <returns>A new instance of IniDB.</returns>
        internal static IniDB Load(string resourceName)
        {
            try
            {
                // GetManifestResourceStream returns null for an unknown name, which is turned into
                // the exception below.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        throw new FileNotFoundException($"Embedded resource '{resourceName}' not found. Check the Build Action and namespace spelling.");
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        return new IniDB(ParseIniStream(reader));
                    }
                }
            }
            // NOTE: Catching the general exception type (Exception) to ensure all errors are wrapped 
            // in the documented InvalidOperationException.
            catch (Exception ex)
            {
                // This also wraps the FileNotFoundException above, so callers only ever see
                // InvalidOperationException, with the cause as InnerException.
                throw new InvalidOperationException($"Failed to load INI database from resource '{resourceName}'.", ex);
            }
        }

        /// <summary>
        /// Reads and processes the INI file content from a stream into the internal data structure.
        /// </summary>
        /// <param name="reader">The StreamReader containing the INI content.</param>
        /// <returns>A dictionary representing the parsed INI data (Section -> (Key -> Value)).</returns>
        private static Dictionary<string, Dictionary<string, string>> ParseIniStream(StreamReader reader)
        {
            // Section and key lookups ignore case.
            var iniData = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            // Key-value lines that appear before any section header go into "Global". A later
            // "[Global]" header merges into this same section.
            string currentSection = "Global";
            iniData[currentSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var trimmedLine = line.Trim();

                // Only whole-line comments are recognised. A ';' or '#' after a value stays part
                // of the value.
                if (string.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith(";", StringComparison.OrdinalIgnoreCase) || trimmedLine.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (trimmedLine.StartsWith("[", StringComparison.OrdinalIgnoreCase) && trimmedLine.EndsWith("]", StringComparison.OrdinalIgnoreCase))
                {
                    // A repeated header reuses the existing section, so keys from both blocks
                    // merge. "[]" gives a section with an empty name.
                    currentSection = trimmedLine.Substring(1, trimmedLine.Length - 2).Trim();
                    if (!iniData.ContainsKey(currentSection))
                    {
                        iniData[currentSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    }
                    continue;
                }

                int separatorIndex = trimmedLine.IndexOf("=", StringComparison.OrdinalIgnoreCase);

                // Lines without '=', or that start with '=', are ignored without error.
                if (separatorIndex > 0)
                {
                    var key = trimmedLine.Substring(0, separatorIndex).Trim();
                    // The line is split at the first '=', so a value may itself contain '='.
                    var value = trimmedLine.Substring(separatorIndex + 1).Trim();

                    // A repeated key within a section overwrites the earlier value.
                    iniData[currentSection][key] = value;
                }
            }

            return iniData;
        }

        /// <summary>
        /// Attempts to retrieve a value from the database using the specified section and key.
        /// </summary>
        /// <param name="section">The name of the section (e.g., "Settings").</param>
        /// <param name="key">The name of the key (e.g., "Timeout").</param>
        /// <param name="value">When this method returns, contains the value associated with the specified key, 
        /// if the key is found, otherwise null.</param>
        /// <returns>True if the value was found; otherwise, false.</returns>
        internal bool TryGetValue(string section, string key, out string value)
        {
            if (section == null)
            {
                throw new ArgumentNullException(nameof(section));
            }
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // A missing section and a missing key both return false.
            if (m_data.TryGetValue(section, out var sectionData) && sectionData.TryGetValue(key, out var parsedValue))
            {
                value = parsedValue;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Gets all loaded section names.
        /// </summary>
        internal IEnumerable<string> SectionNames => m_data.Keys;
    }
}
