/*
 * Saves sessions, with an optional journal, or loads sessions, either at a given path or through
 * the overloads without one. DefaultFilter and DefaultExtension describe the file type.
 */
using System.Collections.Generic;

namespace Common.Interfaces.Data
{
    public interface IFileExportImport
    {
        bool Save(string path, IList<ISession> sessions, IJournal journal = null);        
        bool Save(IList<ISession> sessions, IJournal journal = null);        
        bool Load(string path, IList<ISession> sessions);
        bool Load(IList<ISession> sessions);       
        string DefaultFilter { get; }
        string DefaultExtension { get; }
    }
}
