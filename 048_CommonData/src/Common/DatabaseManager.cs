using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Data.Common
{
    /// <summary>
    /// The store in use and what is being worked on: the selected client, its open sessions and its
    /// journal of the day.
    /// </summary>
    public static class DatabaseManager
    {
        private static IDatabase s_database;
        private static IJournal s_journal;
        private static ISession s_launchSession;
        /// <summary>The client whose sessions are open.</summary>
        private static IClient s_client;

        static DatabaseManager()
        {
            Sessions.CollectionChanged += OnSessionsCollectionChanged;
        }

        public static event PropertyChangedEventHandler DatabaseManagerPropertyChanged;

        /// <summary>
        /// The store in use; a store sets itself here when it connects.
        /// </summary>
        public static IDatabase Database
        {
            get => s_database;
            set
            {
                if (ReferenceEquals(s_database, value))
                {
                    return;
                }
                if (s_database != null)
                {
                    s_database.PropertyChanged -= OnDatabasePropertyChanged;
                }
                s_database = value;
                if (s_database != null)
                {
                    s_database.PropertyChanged += OnDatabasePropertyChanged;
                }
                OnPropertyChanged(nameof(Database));
                OnClientChanged();
            }
        }

        /// <summary>
        /// The modules whose sessions the stores load; null loads the sessions of every module.
        /// </summary>
        public static IList<ModuleId> ModuleIds { get; set; }

        public static IClient SelectedClient => Database?.SelectedClient;

        /// <summary>
        /// The sessions being worked on for the selected client.
        /// </summary>
        public static IObservableCollection<ISession> Sessions { get; } = new AsyncObservableCollection<ISession>();

        /// <summary>
        /// The journal being written for the selected client.
        /// </summary>
        public static IJournal Journal
        {
            get => s_journal;
            set
            {
                if (ReferenceEquals(s_journal, value))
                {
                    return;
                }
                if (s_journal != null)
                {
                    s_journal.PropertyChanged -= OnSessionPropertyChanged;
                }
                s_journal = value;
                if (s_journal != null)
                {
                    s_journal.PropertyChanged += OnSessionPropertyChanged;
                }
                OnPropertyChanged(nameof(Journal));
                OnPropertyChanged(nameof(HasNewData));
            }
        }

        /// <summary>
        /// The stored session that was opened, if any; later data is not taken as earlier results.
        /// </summary>
        public static ISession LaunchSession
        {
            get => s_launchSession;
            private set
            {
                s_launchSession = value;
                OnPropertyChanged(nameof(LaunchSession));
            }
        }

        /// <summary>
        /// The stored sessions of the selected client, newest first.
        /// </summary>
        public static IEnumerable<ISession> AllSessions => SelectedClient?.Sessions?.OrderByDescending(s => s.CreationDate);

        public static IObservableCollection<IJournal> ClientJournals => SelectedClient?.Journals;

        /// <summary>
        /// The stored journals of the selected client, newest first.
        /// </summary>
        public static IEnumerable<IJournal> AllJournals => ClientJournals?.OrderByDescending(j => j.CreateDate);

        public static bool SupportDataSave => Database != null && !Database.IsReadOnly;

        public static bool IsJournalSupported => Database?.JournalType != null;

        public static bool HasData => Sessions.Any(s => s.HasData);

        /// <summary>
        /// True when <see cref="Save"/> has something to store: a session with unsaved data or an
        /// edited journal.
        /// </summary>
        public static bool HasNewData => Sessions.Any(IsUnsaved) || IsJournalUnsaved;

        public static bool CanSave => SupportDataSave && SelectedClient != null && HasNewData;

        /// <summary>
        /// Stores the open sessions that hold unsaved data (all that hold data when
        /// <paramref name="asNew"/>) and the journal; false when one of them failed.
        /// </summary>
        public static bool Save(bool asNew)
        {
            bool success = true;
            foreach (var session in Sessions.Where(s => asNew ? s.HasData : IsUnsaved(s)).ToList())
            {
                if (session.Client == null)
                {
                    session.Client = SelectedClient;
                }
                if (session.Save(asNew))
                {
                    // A newly stored session is listed under its client at once.
                    var client = session.Client;
                    if (client?.Sessions != null && !client.Sessions.Any(s => ReferenceEquals(s, session) || session.DatabaseKey != null && Equals(s.DatabaseKey, session.DatabaseKey)))
                    {
                        client.Add(session);
                    }
                }
                else
                {
                    success = false;
                }
            }
            if (IsJournalUnsaved)
            {
                if (Journal.Client == null)
                {
                    Journal.Client = SelectedClient;
                }
                Journal.Save();
            }
            OnPropertyChanged(nameof(HasNewData));
            return success;
        }

        private static bool IsUnsaved(ISession session) => session.HasData && (session.HasNewData || session.IsModified);

        private static bool IsJournalUnsaved => Journal != null && Journal.HasNewData && !Journal.IsReadOnly;

        public static bool SelectClient(IClient client) => SelectClient(client, null, true);

        /// <summary>
        /// Selects <paramref name="client"/> (the store may refuse; the one selected already stays) and
        /// opens <paramref name="session"/> when given; without a new journal the session's journal
        /// is taken.
        /// </summary>
        public static bool SelectClient(IClient client, ISession session, bool newJournal)
        {
            // The client already selected is accepted as it is.
            if (Database == null || !Equals(Database.SelectedClient, client) && !Database.SelectClient(client))
            {
                return false;
            }
            SetSession(session);
            if (!newJournal && session is BaseSession baseSession && baseSession.Journal != null)
            {
                Journal = baseSession.Journal;
            }
            return true;
        }

        /// <summary>
        /// Opens <paramref name="session"/> in place of the open session of its module and side.
        /// </summary>
        public static void SetSession(ISession session)
        {
            if (session == null)
            {
                return;
            }
            var current = Sessions.FirstOrDefault(s => s.ModuleId == session.ModuleId && s.Earside == session.Earside);
            if (current != null)
            {
                Sessions.Remove(current);
            }
            Sessions.Add(session);
            LaunchSession = session;
        }

        private static void OnClientChanged()
        {
            LaunchSession = null;
            // Removed one by one: a reset would make the tests that follow it (ABLB) look up their
            // module's session before the modules open the new client's sessions. When no client was
            // selected before, the sessions holding data without a client stay: saving gives them the client.
            foreach (var session in Sessions.Where(s => s_client != null || s.Client != null || !s.HasData).ToList())
            {
                Sessions.Remove(session);
            }
            var client = s_client = SelectedClient;
            Journal = client != null && IsJournalSupported
                ? client.Journals?.FirstOrDefault(j => !j.IsReadOnly) ?? Database.CreateJournal()
                : null;
            OnPropertyChanged(nameof(SelectedClient));
            OnPropertyChanged(nameof(ClientJournals));
        }

        private static void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IDatabase.SelectedClient))
            {
                OnClientChanged();
            }
        }

        private static void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.OldItems != null)
            {
                foreach (ISession session in args.OldItems)
                {
                    session.PropertyChanged -= OnSessionPropertyChanged;
                }
            }
            if (args.NewItems != null)
            {
                foreach (ISession session in args.NewItems)
                {
                    session.PropertyChanged += OnSessionPropertyChanged;
                }
            }
            OnPropertyChanged(nameof(HasData));
            OnPropertyChanged(nameof(HasNewData));
        }

        private static void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ISession.HasData) || args.PropertyName == nameof(ISession.HasNewData))
            {
                OnPropertyChanged(args.PropertyName);
            }
            else if (args.PropertyName == nameof(ISession.IsModified))
            {
                OnPropertyChanged(nameof(HasNewData));
            }
        }

        private static void OnPropertyChanged(string propertyName)
        {
            DatabaseManagerPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
    }
}
