/*
 * Saves or loads lists of sessions, either at a given path or without one, and each call returns a
 * bool. DefaultFilter and DefaultExtension describe the expected file type.
 */
using Common.Interfaces.Data;

using System.Collections.Generic;

namespace Common.Interfaces.ModuleInterface
{
    public interface IFileExportImport
    {
        bool Save(string path, IList<ISession> sessions);
        bool Save(IList<ISession> sessions);
        bool Load(string path, IList<ISession> sessions);
        bool Load(IList<ISession> sessions);

        string DefaultFilter    { get; }

        string DefaultExtension { get; }
    }
}
