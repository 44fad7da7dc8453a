/*
 * Adapts the external practice database, reached through OtoAccessHelper, to the suite's IDatabase
 * interface, and exposes the currently selected patient as a one-item observable collection of
 * clients. Connect asks the helper to connect, takes its database object, mirrors its connection
 * state, rebuilds the client from the selected patient and registers this instance with
 * DatabaseManager. The patient is chosen in the external patient selector through SelectClient(),
 * and UpdateClient then replaces the collection contents. Sessions are built on the selected
 * patient's session instance. The helper is also stored statically on OtoAccessSession so that
 * saving sessions can reach its report callback.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;

namespace OtoAccess
{
    internal class OtoAccessDatabase : AsyncObservableCollection<IClient>, IDatabase
    {
        /// <summary>
        /// Set from the helper's database by a successful Connect. DatabaseType, CreateSession and
        /// SelectClient dereference it, so they need a prior connection.
        /// </summary>
        private SELDAVEX.Common.DatabaseInterface.IDatabase m_atlasDatabase;
        private OtoAccessClient m_selectedClient;
        private bool m_isConnected;

        public OtoAccessDatabase(OtoAccessHelper otoAccessHelper)
        {
            Helper = otoAccessHelper;
            // The static property is shared by every OtoAccessSession, so constructing another
            // database replaces the helper that all sessions use.
            OtoAccessSession.OtoAccessHelper = otoAccessHelper;
        }

        public bool IsConnected
        {
            get => m_isConnected;
            private set => SetProperty(value, ref m_isConnected);
        }

        public DatabaseType DatabaseType
            => AtlasDatabase.DatabaseType == SELDAVEX.Common.DatabaseInterface.DatabaseType.NOAH ? DatabaseType.Noah : DatabaseType.OtoAccess;

        public Type SessionType => typeof(OtoAccessSession);
        public Type ClientType => typeof(OtoAccessClient);
        public Type JournalType => typeof(OtoAccessJournal);

        public OtoAccessHelper Helper { get; }

        public event Func<bool> CanSwitchClientFunc;

        public IClient SelectedClient
        {
            get
            {
                return m_selectedClient;
            }
            private set
            {
                // Reference comparison: assigning the same client does nothing, while a new
                // wrapper for the same patient counts as a change and clears the old sessions.
                if (m_selectedClient == value)
                {
                    return;
                }
                // to garbage collect orphan sessions
                if (m_selectedClient != null)
                {
                    foreach (var session in m_selectedClient.Sessions)
                    {
                        session.Clear(true);
                    }
                }
                // The cast accepts only OtoAccessClient or null; any other IClient throws
                // InvalidCastException.
                m_selectedClient = (OtoAccessClient)value;
                OnPropertyChanged(nameof(SelectedClient));
            }
        }

        public bool IsReadOnly
        {
            get => false;
        }

        public void AddClient(IClient client)
        {
        }

        public SELDAVEX.Common.DatabaseInterface.IDatabase AtlasDatabase
        {
            get { return m_atlasDatabase; }
            set
            {
                SetProperty(value, ref m_atlasDatabase);
            }
        }

        public ConnectionResult Connect()
        {
            // A repeated call returns Success without reading the selected patient again.
            if (IsConnected)
            {
                return ConnectionResult.Success;
            }

            try
            {
                var result = Helper.Connect();
                // Helper results such as NotRegistered are passed through unchanged, and no state
                // here is modified.
                if (result != ConnectionResult.Success)
                {
                    return result;
                }

                // Order matters: UpdateClient reads SelectedPatient from AtlasDatabase, and
                // registration with DatabaseManager happens only after the client exists.
                AtlasDatabase = Helper.OtoAccessDb;
                IsConnected = AtlasDatabase.IsConnected;
                UpdateClient();
                DatabaseManager.Database = this;
                return ConnectionResult.Success;
            }
            catch (Exception e)
            {
                ErrorLogger.Log(nameof(OtoAccessDatabase), e.ToString());
                // Any exception during connect is reported as a failed connection.
                return ConnectionResult.Failed;
            }
        }

        public IJournal CreateJournal()
        {
            return new OtoAccessJournal(m_selectedClient, null);
        }

        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            // With no selected patient the session gets no backing record; Save creates one from
            // the client's patient later.
            var atlasSession = AtlasDatabase.SelectedPatient?.GetInstance<SELDAVEX.Common.DatabaseInterface.ISession>();
            return new OtoAccessSession(moduleId, earside, SelectedClient, atlasSession);
        }

        public bool Disconnect()
        {
            if (!IsConnected)
            {
                return true;
            }

            // IsConnected is reset here and the helper disconnects, so a later Connect reconnects.
            Helper.Disconnect();
            IsConnected = false;
            return true;
        }

        public IJournal GetLaunchJournal(string[] args)
        {
            if (!IsConnected)
            {
                return null;
            }

            // args are ignored. Returns the first journal whose CreateDate falls on today's date,
            // or null when disconnected, with no client, or with no match; a journal created at
            // 23:59 yesterday is not returned.
            return m_selectedClient?.Journals.Cast<OtoAccessJournal>().FirstOrDefault(d => d.CreateDate.Date == DateTime.Today.Date);
        }

        public bool SaveUser(IUser user)
        {
            return true;
        }

        public bool DeleteUser(IUser user)
        {
            return true;
        }

        /// <summary>
        /// Patients are created, deleted and chosen in the practice software (see SelectClient()).
        /// </summary>
        public IClient CreateClient()
        {
            throw new NotSupportedException();
        }

        void IDatabase.Remove(IClient client)
        {
            throw new NotSupportedException();
        }

        public bool SelectClient(IClient client)
        {
            return false;
        }

        public bool ExecutePrint(string[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The practice software keeps the connection: there are no settings to validate.
        /// </summary>
        public Task<Exception> ValidateConnection()
        {
            return Task.FromResult<Exception>(null);
        }

        public bool SelectClient()
        {
            if (!IsConnected)
            {
                return false;
            }
            var result = false;
            try
            {
                // The veto is asked only when handlers exist; with several handlers, a multicast
                // Func yields only the last handler's answer.
                if (CanSwitchClientFunc != null && !CanSwitchClientFunc())
                {
                    return false;
                }
                // The selector's result decides whether the client is rebuilt; if it throws,
                // result stays false and the error is logged and shown.
                result = AtlasDatabase.ShowPatientSelector();
                if (result)
                {
                    UpdateClient();
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log(nameof(OtoAccessDatabase), e);
                SuiteProps.ErrorMessageBox(e.Message);
            }
            // True only when the selector reported a choice and a client exists afterwards.
            return m_selectedClient != null && result;
        }

        private void UpdateClient()
        {
            // Every call builds a new OtoAccessClient wrapper, so the previous client's sessions
            // are cleared even when the same patient is selected again.
            SelectedClient = AtlasDatabase.SelectedPatient == null
                ? null : new OtoAccessClient(AtlasDatabase.SelectedPatient);
            // The collection then holds exactly this one entry, which is null when no patient is
            // selected.
            Clear();
            Add(m_selectedClient);
        }

        ISession IDatabase.GetLaunchSession(string[] args)
        {
            return null;
        }
    }
}
