/*
 * Backs the HearingBI part of database setup by exposing the settings, showing them only at
 * technician access or higher, and offering commands to log in, register the selected entity and
 * sync offline data. The HearingBI control is resolved from the suite as a StudioHBIControl. It
 * can be null until UpdateRegistration activates HearingBI through the main view model and
 * resolves it again. A completed registration persists the database settings.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Common.Config.Suite;
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using HearingBI;
using SelviTix.Studio.Services;

#nullable enable

namespace SelviTix.Studio.ViewModels.Setup
{
  internal class HBIDatabaseSetupViewModel : PropertyChangeHelper
  {
    private readonly MainViewModel m_mainViewModel;
    private readonly IConfiguration m_configuration;
    private readonly DatabaseSettings m_databaseSettings;

    public HBIDatabaseSetupViewModel(DatabaseSettings databaseSettings, MainViewModel mainViewModel)
    {
      m_mainViewModel = mainViewModel;
      m_configuration = mainViewModel.Configuration;
      m_databaseSettings = databaseSettings;
      HBISettings = databaseSettings.HearingBISettings;
      // The as-cast leaves HBIControl null when the resolved control is not a StudioHBIControl.
      HBIControl = SuiteProps.Resolve<HBIControl>() as StudioHBIControl;
      AccessManager = SuiteProps.Resolve<IAccessManager>();
      AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;
      // Login is enabled only when both the server path and the API key are non-empty.
      UpdateRegistrationCommand = new Command(UpdateRegistration, () => !string.IsNullOrEmpty(HBISettings?.ServerPath) && !string.IsNullOrEmpty(HBISettings?.APIKey));
      // Registration needs a control, a selected entity and no existing registration.
      RegistrationCommand = new Command(Register, () => HBIControl != null && HBIControl.SelectedEntity != null && !HBIControl.IsRegistered);
      SyncDataCommand = new Command(SyncOfflineData);
    }

    public HBIControl? HBIControl { get; private set; }

    public IHBISettings HBISettings { get; }

    public IAccessManager AccessManager { get; }

    public bool IsHBISettingsShown => AccessManager.CurrentAccessLevel >= AccessLevel.Technician;

    #region -- Commands --

    private async void UpdateRegistration()
    {
      if (HBIControl == null)
      {
        m_mainViewModel.ActivateHearingBI(false);
        HBIControl = SuiteProps.Resolve<HBIControl>() as StudioHBIControl;
        OnPropertyChanged("HBIControl");
      }

      if (HBIControl == null)
        return;

      // The wait cursor is started only on the UI thread.
      if (Application.Current.Dispatcher.CheckAccess())
        SuiteProps.StartWaitCursor();

      await HBIControl.Login();
    }

    private async void Register()
    {
      await HBIControl?.RegisterNewEntity(HBIControl.SelectedEntity.Id);

      // Settings are saved only when the registration took effect.
      if (HBIControl.IsRegistered)
        SuiteProps.SettingsManager.SaveSetting(m_databaseSettings);
    }

    /// <summary>
    /// Runs the sync on the thread pool and does not wait for it to finish.
    /// </summary>
    private void SyncOfflineData() => Task.Run(async () => await HBIControl?.SyncOfflineData() );

    #endregion
    #region -- Events --

    private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName != "CurrentAccessLevel")
        return;

      // Technician visibility depends on the access level, so only that property change triggers a
      // refresh.
      OnPropertyChanged("IsHBISettingsShown");
    }

    #endregion
    #region -- Properities --

    public Command UpdateRegistrationCommand { get; }

    public Command RegistrationCommand { get; }

    public Command SyncDataCommand { get; }

    #endregion
  }
}
