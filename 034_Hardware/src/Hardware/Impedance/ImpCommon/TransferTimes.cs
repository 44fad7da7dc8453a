using System;
using System.Globalization;
using System.IO;

namespace Hardware.Impedance.ImpCommon
{
    /// <summary>
    /// The record times of a source's last two transfers, kept in a file (two lines), so that the
    /// next transfer, also after a restart, starts after the records already taken.
    /// </summary>
    public class TransferTimes
    {
        private readonly string m_path;

        public TransferTimes(string path)
        {
            m_path = path;
            if (!File.Exists(path))
                return;

            var lines = File.ReadAllLines(path);
            Last = Parse(lines, 0);
            Previous = Parse(lines, 1);
        }

        /// <summary>Newest record time of the last transfer</summary>
        public DateTime Last { get; set; }

        /// <summary>Newest record time of the transfer before it</summary>
        public DateTime Previous { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllLines(m_path, new[] { Last.ToString("o"), Previous.ToString("o") });
        }

        private static DateTime Parse(string[] lines, int index)
        {
            return index < lines.Length && DateTime.TryParse(lines[index], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time)
                ? time
                : default(DateTime);
        }
    }
}
