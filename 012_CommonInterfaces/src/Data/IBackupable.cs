/*
 * Writes a backup to a stream or reads one from it, returning a bool.
 */
using System.IO;

namespace Common.Interfaces.Data
{
    public interface IBackupable
    {
        bool SaveBackup(Stream stream, bool leaveOpen = false);
        bool LoadBackup(Stream stream);
    }
}
