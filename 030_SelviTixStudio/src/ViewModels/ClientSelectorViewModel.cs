/*
 * Backs a dialog for choosing a client and session from an IDatabase and for creating, editing and
 * deleting clients. The visible list m_clients is filtered by FilterText on a background task,
 * which blocks on one AutoResetEvent. That event is signalled by filter edits, by database
 * collection changes, when filtering resumes and on deactivation. Setting IsActive true starts
 * that task, and Close or Dispose ends it. Each edit sets IsFilteringSuspended for its duration,
 * so the task leaves m_clients alone while the edit changes it. Selecting or opening closes the
 * window through the main view model's DialogHelper and records the outcome in WasClientSelected.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Localization.Properties;
using Common.SuiteTools;
using Common.Telemetry;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using SelviTix.Studio.Views;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SelviTix.Studio.ViewModels
{
    internal class ClientSelectorViewModel : BaseViewModel, IWindowViewModel, IDisposable
    {
        private readonly IDatabase m_database;
        private readonly MainViewModel m_mainViewModel;
        private readonly AsyncObservableCollection<IClient> m_clients;
        private IClient m_selectedClient;
        private ISession m_selectedSession;
        private string m_filterText;
        private Task m_filterTask;
        /// <summary>
        /// Each Set releases one WaitOne and then resets, so several signals raised while a pass is
        /// running lead to only one further pass.
        /// </summary>
        private readonly EventWaitHandle m_filterTaskEvent = new AutoResetEvent(false);
        /// <summary>
        /// Read by the filter task before and during each pass, and written by the UI-side edit
        /// methods.
        /// </summary>
        private bool m_isFilteringSuspended;
        private bool m_isActive;

        public ClientSelectorViewModel(IDatabase database, MainViewModel mainViewModel)
        {
            m_database = database;
            m_mainViewModel = mainViewModel;
            m_selectedClient = m_database.SelectedClient;
            // Only a store of the program's own (not Noah's or OtoAccess's) creates, deletes and edits clients.
            CreateClientCommand = new ManualCommand(CreateClient, () => m_database is ILocalDatabase);
            DeleteClientCommand = new ManualCommand(DeleteClient, () => SelectedClient != null && m_database is ILocalDatabase);
            EditClientCommand = new ManualCommand(() => EditClient(), () => SelectedClient != null && m_database is ILocalDatabase);
            DeleteSessionCommand = new GenericManualCommand<ISession>(DeleteSession);
            OpenSessionCommand = new GenericManualCommand<ISession>(s => OpenSession(s));
            SelectClientCommand = new Command(SelectClient);
            OpenClientCommand = new Command(OpenClient);
            CloseCommand = new Command(Close);
            // This is the filtered view exposed as Clients; FilterClients adds and removes entries
            // so that it matches the filter text.
            m_clients = new AsyncObservableCollection<IClient>(m_database);
            ((INotifyCollectionChanged)m_database).CollectionChanged += OnDatabaseCollectionChanged;
        }

        private void CloseWindow(bool clientUpdated)
        {
            WasClientSelected = clientUpdated;
            m_mainViewModel.DialogHelper.CloseWindow(this);
        }

        private void OnDatabaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            m_filterTaskEvent.Set();
        }

        public bool WasClientSelected { get; set; }

        private void SelectClient()
        {
            // The window closes only on success; after a failed switch the dialog stays open.
            var success = DatabaseManager.SelectClient(m_selectedClient);
            if (success)
            {
                CloseWindow(success);
            }
        }

        private void OpenClient()
        {
            OpenSession(SelectedSession);
        }

        public void DeleteClient(IClient? client)
        {
            if (client == null)
            {
                return;
            }

            try
            {
                // The finally block clears this on every exit path, including the early return
                // when the question is declined. That wakes the task for a fresh pass.
                IsFilteringSuspended = true;

                // Captured before removal, so the code knows afterwards whether a replacement
                // selection is needed.
                bool deletedSelectedClient = SelectedClient == client;

                // Only clients with sessions need confirmation; a client without sessions is
                // removed at once. Literal "\n" sequences in the resource text become line breaks.
                if (client.Sessions.Any())
                {
                    if (!SuiteProps.QuestionMessageBox(SuiteProps.ResourceString("DeleteClient_Question").Replace("\\n", "\n"), Resources.Client + ": " + client.LastName + ", " + client.FirstName, System.Windows.MessageBoxButton.YesNo))
                    {
                        return;
                    }
                }

                m_database.Remove(client);
                // Because filtering is suspended, the visible list is updated by hand here.
                m_clients.Remove(client);

                if (deletedSelectedClient)
                {
                    // Falls back to the first visible client, or to null if the list is now empty.
                    SelectedClient = m_clients.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DeleteClient", ex);
                SuiteProps.ErrorMessageBox(ex.Message, null);
            }
            finally
            {
                IsFilteringSuspended = false;
            }
        }

        public void DeleteClient()
        {
            DeleteClient(m_selectedClient);
        }

        private void CreateClient()
        {
            try
            {
                IsFilteringSuspended = true;
                // While suspended, the filter task ignores this signal. The resume in finally then
                // refilters with empty text, so every client, including a new one, is shown.
                FilterText = string.Empty;
                var newClient = new EditClientViewModel(this, null) { OwnerViewModel = this };
                if (SuiteProps.Dialog.ShowDialog(newClient).IsOK())
                {
                    // The new client is selected only when the dialog is confirmed.
                    OnPropertyChanged("Clients");
                    SelectedClient = newClient.Client;
                }
            }
            finally
            {
                IsFilteringSuspended = false;
            }
        }

        private bool EditClient(IClient? client = null)
        {
            try
            {
                IsFilteringSuspended = true;
                FilterText = string.Empty;
                // The command passes no argument, so from the UI this always edits the selected
                // client.
                var result = SuiteProps.Dialog.ShowDialog(new EditClientViewModel(this, client ?? m_selectedClient) { OwnerViewModel = this }).IsOK();
                // Raised whether or not the dialog was confirmed.
                OnPropertyChanged("Clients");
                return result;
            }
            finally
            {
                IsFilteringSuspended = false;
            }
        }

        private bool OpenSession(ISession? session)
        {
            SuiteProps.StartWaitCursor();

            // Closing follows the outcome; when opening fails, a session of the selected client is
            // still set on its own (not another client's: the switch to it was refused).
            var success = DatabaseManager.SelectClient(m_selectedClient, session, false);
            // The window closes either way, with success stored as WasClientSelected.
            CloseWindow(success);
            // Object.Equals returns false if either side is null and the other is not, so a
            // missing current client skips the fallback.
            if (!success && (session != null) && Equals(session.Client, DatabaseManager.SelectedClient))
            {
                DatabaseManager.SetSession(session);
            }

            return success;
        }

        private void DeleteSession(ISession? session)
        {
            if (SuiteProps.QuestionMessageBox(SuiteProps.ResourceString("DeleteSession_Question"), Resources.Session_String, System.Windows.MessageBoxButton.YesNo))
            {
                try
                {
                    // The session is removed through the selected client; any error is logged and
                    // shown instead of propagating.
                    m_selectedClient.Remove(session!);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("DeleteSession", ex);
                    SuiteProps.ErrorMessageBox(ex.Message, null);
                }
            }
        }

        public IDatabase Database => m_database;

        public IClient SelectedClient
        {
            get => m_selectedClient;
            set
            {
                // Assigning the current client again raises no notifications.
                if (value == m_selectedClient)
                {
                    return;
                }

                m_selectedClient = value;
                SuiteProps.StartWaitCursor();

                OnPropertyChanged("SelectedClient");
                // The can-execute checks of both commands depend on SelectedClient being non-null,
                // so they are re-evaluated here.
                DeleteClientCommand.Update();
                EditClientCommand.Update();

                // Sessions is derived from SelectedClient and has no notification of its own.
                OnPropertyChanged("Sessions");
            }
        }

        public ISession SelectedSession { get => m_selectedSession; set => SetProperty(value, ref m_selectedSession); }
#pragma warning disable CA1065
        public IObservableCollection<ISession> Sessions => SelectedClient?.Sessions!;
#pragma warning restore CA1065
#pragma warning disable CA1065
        public IObservableCollection<IJournal> Journals => SelectedClient?.Journals!;
#pragma warning restore CA1065
        public IObservableCollection<IClient> Clients => m_clients;

        public string FilterText
        {
            get => m_filterText;
            set
            {
                if (value == m_filterText)
                {
                    return;
                }

                m_filterText = value;
                m_filterTaskEvent.Set();

                OnPropertyChanged("FilterText");
            }
        }

        private void FilterTask()
        {
            while (IsActive)
            {
                // The task blocks here until a signal arrives. It re-checks IsActive afterwards,
                // because deactivation also signals.
                m_filterTaskEvent.WaitOne();
                if (!IsActive)
                {
                    return;
                }

                try
                {
                    FilterClients();
                }
                catch (Exception)
                {
                    // Re-signalling makes the next loop iteration run FilterClients again at once,
                    // instead of waiting for another change.
                    m_filterTaskEvent.Set();
                }
            }
        }

        private bool IsFilteringSuspended
        {
            get => m_isFilteringSuspended;
            set
            {
                m_isFilteringSuspended = value;

                // Resuming always signals, so that changes made while suspended are reflected.
                if (!m_isFilteringSuspended)
                {
                    m_filterTaskEvent.Set();
                }
            }
        }

        private void FilterClients()
        {
            // For example, "  Sm " becomes "sm" and matches "Smith"; the ordinal comparison also
            // ignores case.
            var filterText = m_filterText?.ToLower().Trim() ?? string.Empty;

            // The lock serialises each pass with any other code that locks the same database
            // object.
            lock (m_database)
            {
                if (IsFilteringSuspended)
                {
                    return;
                }

                foreach (var client in m_database)
                {
                    // Empty text matches every client. The Contains checks keep the list free of
                    // duplicates and make repeated passes change nothing when the filter is
                    // unchanged.
                    if (string.IsNullOrEmpty(filterText) || client.GetFullName().IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (!m_clients.Contains(client))
                        {
                            m_clients.Add(client);
                        }
                    }
                    else
                    {
                        if (m_clients.Contains(client))
                        {
                            m_clients.Remove(client);
                        }
                    }

                    // Checked after each client, so that a starting edit interrupts a pass. The
                    // partial list stands until the resume signal triggers a full pass.
                    if (IsFilteringSuspended)
                    {
                        return;
                    }
                }
            }
        }

        private void Close()
        {
            // Clearing IsActive first lets the task exit before the window closes.
            IsActive = false;
            CloseWindow(false);
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                m_isActive = value;

                if (value)
                {
                    IsFilteringSuspended = false;
                    // A new task is started on each activation. It loops until IsActive is
                    // cleared.
                    m_filterTask = new Task(FilterTask);
                    m_filterTask!.Start();
                }
                else
                {
                    IsFilteringSuspended = true;
                    // The signal wakes a blocked task so it sees IsActive false and returns. The
                    // task is released, not awaited.
                    m_filterTaskEvent.Set();
                    m_filterTask = null;
                }
            }
        }

        public ManualCommand EditClientCommand { get; }
        public ICommand CreateClientCommand { get; }
        public ManualCommand DeleteClientCommand { get; }
        public ICommand OpenSessionCommand { get; }
        public ICommand DeleteSessionCommand { get; }
        public ICommand SelectClientCommand { get; }
        public ICommand OpenClientCommand { get; }
        public ICommand CloseCommand { get; }

        #region IDisposable

        public void Dispose()
        {
            // Disposal stops the filter loop the same way Close does.
            IsActive = false;
        }

        #endregion

        #region IWindowViewModel

        public Type WindowsType => typeof(ClientSelectorWindow);

        #endregion

    }
}
