using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Himsa.Noah.Modules;
using Seldavex.MvvmTools.Collections;

namespace Noah.Common
{
    /// <summary>
    /// The Noah store: its one client is the patient selected in Noah; sessions and journals are that
    /// patient's actions. Patients are created, chosen and deleted in Noah.
    /// </summary>
    internal class NoahDatabase : AsyncObservableCollection<IClient>, IDatabase
    {
        private NoahClient m_selectedClient;
        private bool m_isConnected;

        public NoahDatabase(NoahHelper noahHelper)
        {
            NoahHelper = noahHelper;
            // Sessions reach their store through Current.
            Current = this;
        }

        public static NoahDatabase Current { get; private set; }

        public NoahHelper NoahHelper { get; }

        public ModuleAPI ModuleApi => NoahHelper.ModuleApi;

        public bool IsConnected
        {
            get => m_isConnected;
            private set => SetProperty(value, ref m_isConnected);
        }

        public DatabaseType DatabaseType => DatabaseType.Noah;

        public Type SessionType => typeof(NoahSession);
        public Type ClientType => typeof(NoahClient);
        public Type JournalType => typeof(NoahJournal);

        public event Func<bool> CanSwitchClientFunc;

        public IClient SelectedClient => m_selectedClient;

        public bool IsReadOnly => false;

        /// <summary>
        /// Connects when not connected; false when Noah cannot be reached.
        /// </summary>
        public bool EnsureConnected() => IsConnected || Connect() == ConnectionResult.Success;

        public ConnectionResult Connect()
        {
            if (IsConnected)
            {
                return ConnectionResult.Success;
            }

            var result = NoahHelper.Connect();
            if (result != ConnectionResult.Success)
            {
                return result;
            }

            IsConnected = true;
            UpdateClient();
            DatabaseManager.Database = this;
            return ConnectionResult.Success;
        }

        public bool Disconnect()
        {
            NoahHelper.Disconnect();
            IsConnected = false;
            return true;
        }

        public IClient CreateClient() => throw new NotSupportedException();

        public void AddClient(IClient client)
        {
        }

        void IDatabase.Remove(IClient client) => throw new NotSupportedException();

        public bool SelectClient(IClient client) => false;

        /// <summary>
        /// Takes the patient now selected in Noah, unless a handler vetoes the switch.
        /// </summary>
        public bool SelectClient()
        {
            if (!IsConnected || (CanSwitchClientFunc != null && !CanSwitchClientFunc()))
            {
                return false;
            }

            UpdateClient();
            return m_selectedClient != null;
        }

        public ISession CreateSession(ModuleId moduleId, Earside earside) => new NoahSession(null, moduleId, earside, m_selectedClient);

        public ISession GetLaunchSession(string[] args = null) => null;

        public IJournal CreateJournal() => new NoahJournal(m_selectedClient);

        /// <summary>
        /// Today's journal of the patient, if there is one.
        /// </summary>
        public IJournal GetLaunchJournal(string[] args = null)
            => m_selectedClient?.Journals.FirstOrDefault(j => j.CreateDate.Date == DateTime.Today);

        public bool ExecutePrint(string[] args) => false;

        /// <summary>
        /// Users are Noah's: nothing is stored here.
        /// </summary>
        public bool SaveUser(IUser user) => true;

        public bool DeleteUser(IUser user) => true;

        public Task<Exception> ValidateConnection() => Task.FromResult<Exception>(null);

        private void UpdateClient()
        {
            var patient = ModuleApi?.CurrentPatient;
            if (patient != m_selectedClient?.DatabaseKey)
            {
                m_selectedClient = patient == null ? null : new NoahClient(patient);
                Clear();
                if (m_selectedClient != null)
                {
                    Add(m_selectedClient);
                }

                OnPropertyChanged(nameof(SelectedClient));
            }
        }
    }
}
