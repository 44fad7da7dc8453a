using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// The program's session file (IFileExportImport): the backups of the sessions, each under its
    /// module and side. The modules save and open it; the command line's auto load and auto save
    /// (-autoload, -autosave, -autosavemodules, -autosaveforce) read and write it unattended.
    /// </summary>
    public class SessionFile : IFileExportImport
    {
        public string DefaultFilter => "*" + DefaultExtension + "|*" + DefaultExtension;

        public string DefaultExtension => ".json";

        /// <summary>Writes the sessions that hold data; false when none does or writing fails.</summary>
        public bool Save(string path, IList<ISession> sessions, IJournal journal = null)
        {
            var text = ToText(sessions);
            if (text == null)
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text);
            return true;
        }

        /// <summary>The file's bytes for the sessions (the HearingBI report of a module); null when none holds data.</summary>
        public byte[] ToBytes(IList<ISession> sessions)
        {
            var text = ToText(sessions);
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>The file's text for the sessions (the OtoAccess report of a module); null when none holds data.</summary>
        public static string ToText(IList<ISession> sessions)
        {
            var entries = new JArray();
            foreach (var session in sessions.Where(s => s != null && s.HasData))
            {
                using (var stream = new MemoryStream())
                {
                    if (!session.SaveBackup(stream, true))
                        return null;
                    entries.Add(new JObject
                    {
                        ["ModuleId"] = session.ModuleId.ToString(),
                        ["Earside"] = session.Earside.ToString(),
                        ["Session"] = JToken.Parse(Encoding.UTF8.GetString(stream.ToArray()))
                    });
                }
            }
            return entries.Count == 0 ? null : new JObject { ["Sessions"] = entries }.ToString();
        }

        public bool Save(IList<ISession> sessions, IJournal journal = null)
        {
            var dialog = new SaveFileDialog { DefaultExt = DefaultExtension, Filter = DefaultFilter };
            return dialog.ShowDialog() == true && Save(dialog.FileName, sessions, journal);
        }

        public bool Load(string path, IList<ISession> sessions) => Load(path, sessions, null);

        /// <summary>
        /// Reads the file into the sessions of the same module and side; a session the list lacks is
        /// made by <paramref name="createSession"/> when given, else that part of the file is skipped.
        /// True when a session was read.
        /// </summary>
        public static bool Load(string path, IList<ISession> sessions, Func<ModuleId, Earside, ISession> createSession)
        {
            bool loaded = false;
            foreach (var entry in JObject.Parse(File.ReadAllText(path))["Sessions"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                if (!Enum.TryParse((string)entry["ModuleId"], out ModuleId moduleId) || !Enum.TryParse((string)entry["Earside"], out Earside earside))
                    continue;
                var session = sessions.FirstOrDefault(s => s.ModuleId == moduleId && s.Earside == earside) ?? createSession?.Invoke(moduleId, earside);
                if (session != null && entry["Session"] != null)
                    loaded |= session.LoadBackup(new MemoryStream(Encoding.UTF8.GetBytes(entry["Session"].ToString())));
            }
            return loaded;
        }

        public bool Load(IList<ISession> sessions)
        {
            var dialog = new OpenFileDialog { DefaultExt = DefaultExtension, Filter = DefaultFilter };
            return dialog.ShowDialog() == true && Load(dialog.FileName, sessions);
        }

        /// <summary>
        /// Auto save: writes the sessions of <paramref name="moduleIds"/> (all when null) to each
        /// path, when one holds new data or <paramref name="force"/> is set. True when written.
        /// </summary>
        public bool AutoSave(IEnumerable<ISession> sessions, IEnumerable<string> paths, IList<ModuleId> moduleIds, bool force)
        {
            var saved = sessions.Where(s => moduleIds == null || moduleIds.Contains(s.ModuleId)).ToList();
            if (paths == null || !(force || saved.Any(s => s.HasNewData)))
                return false;
            bool written = false;
            foreach (var path in paths)
                written |= Save(path, saved);
            return written;
        }
    }
}
