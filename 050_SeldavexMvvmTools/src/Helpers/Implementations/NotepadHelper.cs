using System;
using System.Diagnostics;
using System.IO;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Shows a text, or a text file, in Notepad.
    /// </summary>
    public static class NotepadHelper
    {
        /// <summary>
        /// Opens <paramref name="textOrPath"/> in Notepad: an existing file as it is, any other
        /// text written to a temporary file first. False when Notepad could not be started.
        /// </summary>
        public static bool Show(string textOrPath)
        {
            try
            {
                string path = textOrPath;
                if (!File.Exists(path))
                {
                    path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
                    File.WriteAllText(path, textOrPath?.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                }
                return Process.Start("notepad.exe", "\"" + path + "\"") != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
