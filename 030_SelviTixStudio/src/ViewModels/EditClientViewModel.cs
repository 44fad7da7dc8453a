/*
 * Dialog view model that edits a working copy of a client rather than the client itself. The
 * constructor always creates a fresh client from the database and, when an existing client is
 * passed in, copies that client's data into it. Any property change on the copy marks the data
 * dirty and refreshes the Apply button, which is enabled only for a changed client with a first
 * and last name. On Apply or Yes, a new client is saved and added to the database, while an
 * existing one receives the copy's data back and is saved. A failure shows the exception and keeps
 * the dialog open.
 */
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Controls;
using System.Collections.Generic;
using System;
using Common.Interfaces.Enums;
using System.Windows;
using Seldavex.MvvmTools.Interfaces;
using System.ComponentModel;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels
{
    class EditClientViewModel : BaseDialogViewModel
    {
        #region Private Instance Variables
        /// <summary>
        /// The client being edited, or null when a new client is being created; it is written to
        /// only in Close, on Apply or Yes.
        /// </summary>
        readonly IClient m_editClient;
        /// <summary>
        /// Working copy bound to the view; every edit lands here first.
        /// </summary>
        IClient m_client;
        readonly ClientSelectorViewModel m_clientSelectorViewModel;
        /// <summary>
        /// Set by the first property change of the working copy and never cleared, so Apply stays
        /// enabled once any edit has been made.
        /// </summary>
        bool m_dirtyData = false;
        
        /// <summary>
        /// The order here is the order in which Genders offers the values.
        /// </summary>
        readonly List<Gender> m_genders = new List<Gender>()
        {
            Gender.Unknown,
            Gender.Female,
            Gender.Male
        };

        
        #endregion
        #region C'tors
        public EditClientViewModel(ClientSelectorViewModel clientSelectorViewModel, IClient editClient)
        {
            m_clientSelectorViewModel = clientSelectorViewModel;
            m_editClient = editClient;
            m_buttons = new List<DialogButton>
            {
                new DialogButton(Seldavex.MvvmTools.Interfaces.ButtonType.Apply, IsActionButtonEnabled),
                new DialogButton(Seldavex.MvvmTools.Interfaces.ButtonType.Cancel),
            };
            // A new client is created even when editing, so cancelling leaves the original client
            // untouched.
            var newClient = Database.CreateClient();
            Client = editClient == null
                   ? newClient
                   : CloneHelper.Copy(editClient, newClient);

            Title = Common.Localization.Properties.Resources.Client;
        }

        #endregion

        /// <summary>
        /// Borrowed from the selector, so both view models work on the same database.
        /// </summary>
        IDatabase Database => m_clientSelectorViewModel.Database;

        #region Methods



        /// <summary>
        /// Saving is allowed only when the client has a first and last name and its data has changed.
        /// </summary>
        bool IsActionButtonEnabled()
        {
            if (!ValidateClient())
                return false;
            return m_dirtyData;
        }

        void OnClientPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_dirtyData = true;
            Update();
        }
        #endregion

        #region Properties

        public IClient Client
        {
            get => m_client;
            private set
            {
                // OnClientPropertyChanged is referenced only here, so this call is what links the
                // copy's changes to the dirty flag.
                if (ReplaceProperty(value, ref m_client, OnClientPropertyChanged, nameof(Client)))
                    Update();
            }
        }




        bool ValidateClient()
        {
            if (Client == null)
                return false;
            if (String.IsNullOrEmpty(Client?.FirstName))
                return false;
            if (String.IsNullOrEmpty(Client?.LastName))
                return false;

            return true;
        }





        public List<Gender> Genders => m_genders;

        /// <summary>
        /// Start of the date range shown for the date of birth: January 1st, 60 years back.
        /// </summary>
        public DateTime DisplayDate => new DateTime(DateTime.Now.Year - 60, 1, 1);
        /// <summary>
        /// Ends the date range at today, so a birth date cannot lie in the future.
        /// </summary>
        public DateTime DisplayDateEnd => DateTime.Now;


        #endregion

        #region Methods
        /// <summary>
        /// ValidateClient again to avoid somebody closing the dialog by keyboard.
        /// </summary>
        public override void Close(ButtonType buttonType = ButtonType.OK)
        {
            switch (buttonType)
            {
                case ButtonType.Cancel:
                    break;
                case ButtonType.Apply:
                case ButtonType.Yes:
                    // The client is checked again because the dialog can also be closed by
                    // keyboard without the button's enabled check.
                    if (!ValidateClient())
                        return;
                    try
                    {
                        if (m_editClient == null)
                        {
                            if (Client != null)
                            {
                                Client.Save();
                                // The new client is saved before being registered with the
                                // database.
                                Database.AddClient(Client);
                            }
                        }
                        else if (Client != null)
                        {
                            // Copies the edited data back onto the original object, so existing
                            // references to it see the changes.
                            CloneHelper.Copy(Client, m_editClient);
                            m_editClient.Save();
                        }
                    }
                    catch( Exception ex )
                    {
                        Common.SuiteTools.SuiteProps.ExceptionMessageBox(ex);
                        // Returning before base.Close leaves the dialog open after an error.
                        return;
                    }
                    break;
                default:
                    break;
            }
            base.Close(buttonType);
        }
        #endregion

        #region Implementation of BaseDialogViewModel
        protected override FrameworkElement GenerateView() => new Views.EditClientView(this);
        #endregion
    }
}
