/*
 * Contract for a client database. Connect returns a ConnectionResult, and the database enumerates
 * its clients and raises collection and property changes. It creates clients, sessions for a
 * module and side, and journals, and it can get a launch session or journal from optional
 * arguments. It tracks a selected client and exposes a CanSwitchClientFunc event. It also runs
 * printing from arguments, saves and deletes users, and checks the connection asynchronously,
 * giving back an Exception.
 */
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Common.Interfaces.Data
{
    public interface IDatabase : IEnumerable<IClient>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        ConnectionResult Connect();
        bool Disconnect();
        bool IsConnected { get; }
        DatabaseType DatabaseType { get; }
        Type SessionType { get; }
        Type ClientType { get; }
        Type JournalType { get; }
        IClient CreateClient();
        void AddClient(IClient client);
        void Remove(IClient client);
        IClient SelectedClient { get; }
        bool SelectClient(IClient client);
        bool SelectClient();
        ISession CreateSession(ModuleId moduleId, Earside earside);
        ISession GetLaunchSession(string[] args = null);
        IJournal CreateJournal();
        IJournal GetLaunchJournal(string[] args = null);
        event Func<bool> CanSwitchClientFunc;
        bool IsReadOnly { get; }
        bool ExecutePrint(string[] args);
        bool SaveUser(IUser user);
        bool DeleteUser(IUser user);
        Task<Exception> ValidateConnection();
    }
}
