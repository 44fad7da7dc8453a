/*
 * Declares a disposable helper that connects and disconnects, reports whether OtoAccess is
 * installed, returns the examiner's name and GUID, creates an IDatabase and holds a report
 * callback.
 */
using System;
using System.Collections.Generic;

using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
    public interface IOtoAccessHelper : IDisposable
    {
        ConnectionResult Connect();
        void Disconnect();
        bool IsOtoAccessInstalled { get; }
        string GetExaminerName();
        Guid GetExaminerGuid();
        IDatabase CreateDatabase();
        Func<ModuleId, IList<ISession>, string> CreateReport { get; set; }
    }
}
