/*
 * Validates license files by decrypting them, parsing a JSON Key, and matching its hardware
 * identifiers against identifiers read from the local machine. Results are cached per resolved
 * path in a lock-guarded dictionary. CheckLicense resolves the path, consults the cache, then
 * decrypts and parses the first line, counts identifier matches, and finally enforces the time
 * limit. The time limit is checked against a hidden, encrypted timestamp file in local application
 * data that records the last check. CheckLicenseKey scans the configured data folders for a
 * passing license whose Data holds a given entry, and Reset clears the cache so files are read
 * again.
 */
using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;

namespace Common.SuiteTools
{
    /**
     * To create a license key file, use pattern.
     * 
     * @{
     *   "TimeLimit" : "7.0:0:0",  // Days.Hours:Minutes:Seconds. Or 0 for unlimited time.
     *   "Keys":
     *   [
     *     "mllis2ki-t4lvtjbb#bbmrbiyp",  // At least 60% must match the local machine.
     *     "00069ICj9p9f8cHI#mbpuyyayv",  // MAC addr
     *     "gh54l22i58#jyt45",
     *     "56u295674yrjhbge#ubvk458fu",
     *   ],
     *   "Data" : { "SomeKey1": "SomeVal", "SomeKey_2": 999.99 } // Extra data, if needed.
     * }
     * 
     * The file is decrypted with the password during read.
     */

    [SecuritySafeCritical]
    public static class LicenseKey
    {
        /// <summary>
        /// Written into every new Key and LastTime as their Version.
        /// </summary>
        private const int KeyVersion = 1;
        private const string DefaultPassword = "<default-password>";
        private const string LastTimeFileName = "cache_E4EC0EEC-B895-4EA3-804A-0079F0DAE9F1.dat";
        /// <summary>
        /// Twelve-hour tolerance, added to the reported time left and allowed as clock drift when
        /// comparing against the stored last check time.
        /// </summary>
        private static readonly TimeSpan EpsilonSpan = new TimeSpan(0, 12, 0, 0);

        #region Cache
        /// <summary>
        /// Deserialized license content; a zero TimeLimit means no expiry, otherwise the license
        /// ends at TimeCreated plus TimeLimit in UTC.
        /// </summary>
        public class Key
        {
            public int Version { get; set; } = KeyVersion;
            public TimeSpan TimeLimit { get; set; }
            public DateTime TimeCreated { get; set; } = DateTime.UtcNow;
            public IList<string> Keys { get; set; }
            public Dictionary<string, object> Data = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Persisted time of the last time-limited check, compared on the next check to spot a
        /// clock that has been set back.
        /// </summary>
        public class LastTime
        {
            public int Version { get; set; } = KeyVersion;
            public DateTime Time { get; set; } = DateTime.UtcNow;
        }

        /// <summary>
        /// Keyed by resolved full path, case-insensitively. A null value marks a path that failed
        /// before the time check, so it is refused without rereading; a license that fails the time
        /// check is stored with Data cleared and a one-second TimeLimit.
        /// </summary>
        private static readonly Dictionary<string, Key> m_cache = new Dictionary<string, Key>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Needed after a license file changes, because cached results, failures included, are
        /// otherwise reused for the life of the process.
        /// </summary>
        [SecuritySafeCritical]
        public static void Reset()
        { lock (m_cache) { m_cache.Clear(); } }
        #endregion

        #region Load
        /// <summary>
        /// Resolved on every access; a null configuration makes CheckLicenseKey return false with
        /// null data.
        /// </summary>
        private static IConfiguration Configuration => SuiteProps.Resolve<IConfiguration>();

        [SecuritySafeCritical]
        public static bool CheckLicense(string password, string path)
        { return CheckLicense(password, path, out var _, out var _, null); }

        [SecuritySafeCritical]
        public static bool CheckLicense(string password, string path, out Dictionary<string, object> data)
        { return CheckLicense(password, path, out data, out var _, null); }

        [SecuritySafeCritical]
        public static bool CheckLicenseKey(string licenseKey)
        { return CheckLicenseKey(licenseKey, out var _); }

        [SecuritySafeCritical]
        public static bool CheckLicenseKey(string licenseKey, out Dictionary<string, object> data)
        {
            // Returns the Data of the first *.lic file in dir that passes CheckLicense with the
            // default password and whose Data contains licenseKey as a key; enumeration order is
            // whatever the file system yields.
            Dictionary<string, object> _CheckLicense(string dir)
            {
                foreach (var file in Directory.EnumerateFiles(dir, "*.lic"))
                    if (CheckLicense(null, file, out var _data, out var _, null) && _data != null && _data.ContainsKey(licenseKey))
                        return _data;
                return null;
            }
            data = null;
            if (Configuration == null)
                return false;
            // DataPath is searched first, and CompanyDataPath only when no file there matched.
            data = _CheckLicense(Configuration.DataPath);
            if (data == null)
                data = _CheckLicense(Configuration.CompanyDataPath);
            return data != null;
        }

        [SecuritySafeCritical]
        public static bool CheckLicense(string password, string path, out Dictionary<string, object> data, out TimeSpan? daysLeft, IList<string> keys = null)
        {
            data = null;
            daysLeft = null;
            try
            {
                // A bare file name resolves under the common application data folder, so the cache
                // key is a full path.
                path = GetPath(path);
                lock (m_cache)
                {
                    // A cached entry answers without touching disk, but time left and expiry are
                    // recomputed against the current clock.
                    if (m_cache.TryGetValue(path, out var cached))
                    {
                        if (cached == null)
                            return false;
                        data = cached.Data;
                        daysLeft = GetTimeLeft(cached);
                        return !IsExpired(cached);
                    }
                    // Marks the path as failed before any work, so every early return or swallowed
                    // exception below leaves a refusal in the cache.
                    m_cache[path] = null;
                    if (!File.Exists(path))
                        return false;
                    var json = string.Empty;
                    // A null password falls back to DefaultPassword, and the same password later
                    // builds the encryptor for the time file.
                    var decryptorTransform = SuiteProps.CreateCryptoTransform(password ?? DefaultPassword, false);
                    using (var r = CryptoFileHelper.CreateStreamReader(path, decryptorTransform))
                        json = r.ReadLine().Trim();
                    // Text after the last closing brace is dropped; with no brace at all the file
                    // is refused.
                    var i = json.LastIndexOf('}');
                    if (i == -1)
                        return false;
                    json = json.Substring(0, i + 1);
                    if (json.FirstOrDefault() != '[')
                        json.Insert(0, "[");
                    if (json.Last() != ']')
                        json += "]";
                    var key = new Key();
                    if (!JsonTools.LoadText(key, json))
                        return false;
                    // Callers may pass a fixed identifier list, such as one from LoadKeys;
                    // otherwise this machine's identifiers are gathered.
                    if (keys == null)
                        keys = CreateKeys();
                    var count = 0;
                    for (i = 0; i < key.Keys.Count; i++)
                        if (!string.IsNullOrEmpty(key.Keys[i]))
                            if (keys.Any(k => k.EqualsNoCase(key.Keys[i])))
                                count++;
                    // Empty entries never match but still count toward the total, and matching
                    // ignores case. Example: with 4 entries the threshold is 2.4, so 3 matches
                    // pass and 2 fail; with 5 entries exactly 3 are needed.
                    if (count < key.Keys.Count * 0.6)
                        return false;
                    if (CheckTimeLimit(key, decryptorTransform, SuiteProps.CreateCryptoTransform(password ?? DefaultPassword, true), out daysLeft))
                    {
                        m_cache[path] = key;
                        data = key.Data;
                        return true;
                    }
                    // The one-second limit makes every later cached lookup of this path report it
                    // as expired, with no data.
                    key.Data = null;
                    key.TimeLimit = new TimeSpan(0, 0, 0, 1);
                    m_cache[path] = key;
                    return false;
                }
            }
            catch { }
            return false;
        }

        [SecuritySafeCritical]
        private static TimeSpan? GetTimeLeft(Key key)
        {
            if (key.TimeLimit == TimeSpan.Zero)
                return null;
            // Example: created 10 days ago with a 7-day limit gives minus 3 days plus 12 hours,
            // reported as minus 2.5 days; the tolerance affects only this reported value, not
            // IsExpired.
            return (key.TimeCreated + key.TimeLimit - DateTime.UtcNow).Add(EpsilonSpan);
        }

        /// <summary>
        /// A zero limit never expires; otherwise the key is expired once the UTC clock reaches
        /// TimeCreated plus TimeLimit, with no tolerance.
        /// </summary>
        [SecuritySafeCritical]
        private static bool IsExpired(Key key)
        { return key.TimeLimit != TimeSpan.Zero && key.TimeCreated + key.TimeLimit <= DateTime.UtcNow; }

        /// <summary>
        /// Only time-limited keys use the time file. If the recorded last check lies more than 12
        /// hours after now, the check fails. A missing or unreadable time file lets it continue.
        /// The current time is then saved with write-through, and a failed save or any exception
        /// fails the check.
        /// </summary>
        [SecuritySafeCritical]
        private static bool CheckTimeLimit(Key key, ICryptoTransform decryptorTransform, ICryptoTransform encryptorTransform, out TimeSpan? daysLeft)
        {
            daysLeft = null;
            try
            {
                if (key.TimeLimit != TimeSpan.Zero)
                {
                    var lastTime = new LastTime();
                    var timeFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LastTimeFileName);
                    if (JsonTools.Load(lastTime, timeFile, decryptorTransform, JsonTools.Flags.None))
                        if (lastTime.Time > DateTime.UtcNow + EpsilonSpan)
                            return false;
                    lastTime.Time = DateTime.UtcNow;
                    if (!JsonTools.Save(lastTime, timeFile, encryptorTransform, JsonTools.Flags.WriteThrough))
                        return false;
                    // The hidden attribute is reapplied after every save.
                    File.SetAttributes(timeFile, File.GetAttributes(timeFile) | FileAttributes.Hidden);
                    daysLeft = GetTimeLeft(key);
                    return !IsExpired(key);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Collects hardware identifiers in a fixed order, skipping empty values and the literal
        /// values "none" and "empty"; MAC addresses are appended without that filter. Any exception
        /// yields null, which makes CheckLicense's match loop throw into its catch and refuse the
        /// license.
        /// </summary>
        [SecuritySafeCritical]
        public static IList<string> CreateKeys()
        {
            try
            {
                var keys = new List<string>();

                void _add(string s)
                {
                    if (!string.IsNullOrEmpty(s) && !s.EqualsNoCase("none") && !s.EqualsNoCase("empty"))
                        keys.Add(s);
                }

                _add(WmiManagement.SystemUUID);
                _add(WmiManagement.ProcessorId);
                _add(WmiManagement.BIOSSerialNumber);
                _add(WmiManagement.BaseboardSerialNumber);
                _add(WmiManagement.DiskDriveSerialNumber);
                _add(WmiManagement.SystemVolumeSerialNumber);
                keys.AddRange(WmiManagement.MacAddresses);
                return keys;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Reads a JSON string list from path; any exception returns null instead of a list.
        /// </summary>
        [SecuritySafeCritical]
        public static IList<string> LoadKeys(string path)
        {
            try
            {
                var keys = new List<string>();
                JsonTools.Load(keys, path);
                return keys;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A path with a directory part is returned unchanged, so "app.lic" becomes that file in
        /// the common application data folder while "C:\lic\app.lic" stays as given.
        /// </summary>
        public static string GetPath(string path)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(path)))
                return path;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
        }
        #endregion
    }
}
