/*
 * Drives the calibration settings dialog. It edits calibration and environment settings, plus
 * equipment settings when an SPL meter manager is available, through generic setup tabs.
 * OnInitDialog takes clones of every settings object it can reach, and closing with anything but
 * OK copies those clones back into the live objects. While the dialog is active it listens to the
 * SPL meter manager: switching meters resets the equipment name, serial and calibration date, and
 * the meter view model's read request fills them from the connected meter. Deactivate unhooks
 * these handlers and saves the environment settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Cores.AudCalibration.Views;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

#nullable enable

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// View model foor the calibration setup dialog.
    /// </summary>
    public class CalibrationSetupViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Clones taken in OnInitDialog and matched back by runtime type in OnCancel. The field is
        /// null until the dialog is initialised.
        /// </summary>
        private List<object>? m_savedData;
        private readonly ISettingsManager m_settingsManager;
        private readonly CalibrationSettings m_calibrationSettings;
        private readonly EnvironmentSettings m_environmentSettings;
        private readonly ISplMeterManager? m_splMeterManager;
        private readonly IEnvSensorManager? m_envSensorManager;
        private readonly GenericSetupTabViewModel m_calibrationSetupPage;
        private readonly GenericSetupTabViewModel m_environmentSetupPage;
        private readonly GenericSetupTabViewModel? m_calEquipmentSetupPage;

        /// <summary>
        /// Regular constructor.
        /// </summary>
        /// <param name="settingsManager"></param>
        public CalibrationSetupViewModel(ISettingsManager settingsManager)
        {
            m_settingsManager = settingsManager;
            // The assignment inside the argument stores the settings field and hands the same
            // object to the tab, so edits made on the tab change the live settings.
            m_calibrationSetupPage = new GenericSetupTabViewModel(settings: m_calibrationSettings = settingsManager.GetSetting<CalibrationSettings>());
            m_environmentSetupPage = new GenericSetupTabViewModel(settings: m_environmentSettings = settingsManager.GetSetting<EnvironmentSettings>());
            m_splMeterManager = SeldavexServiceProvider.ResolveOrDefault<ISplMeterManager>();
            if (m_splMeterManager != null)
            {
                m_calEquipmentSetupPage = new GenericSetupTabViewModel(settings: m_calibrationSettings.EquipmentSettings);
                // Equals treats two null names as equal. A stored entry naming a different meter,
                // or naming one when none is connected, is reset so it does not keep another
                // device's serial and date.
                if (!Equals(m_calibrationSettings.EquipmentSettings?.Name, m_splMeterManager.SplMeter?.Name))
                    UpdateEquipmentSettings();
            }
            m_envSensorManager = SeldavexServiceProvider.ResolveOrDefault<IEnvSensorManager>();
            Icon = new CalibrationIcon();
            Title = SuiteProps.ResourceString("Calibration", null);
            // Replaces the existing buttons with OK and Cancel.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.OK));
            Buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        /// <inheritdoc />
        protected override void Activate()
        {
            // The handlers are hooked only when the manager exposes a meter view model.
            if (SplMeterViewModel != null)
            {
                if (m_splMeterManager != null)
                    m_splMeterManager.PropertyChanged += OnSplMeterManagerPropertyChanged;
                SplMeterViewModel.Filter = null;
                SplMeterViewModel.UseCustom = true;
                // Removing the handler before adding it keeps a single subscription when Activate
                // runs more than once.
                SplMeterViewModel.ReadSplMeterInformation -= ReadSplMeter;
                SplMeterViewModel.ReadSplMeterInformation += ReadSplMeter;
            }
        }

        /// <inheritdoc />
        protected override void Deactivate()
        {
            if (SplMeterViewModel != null)
                SplMeterViewModel.ReadSplMeterInformation -= ReadSplMeter;
            if (m_splMeterManager != null)
                m_splMeterManager.PropertyChanged -= OnSplMeterManagerPropertyChanged;
            // Persists the environment settings through the settings manager.
            m_settingsManager.SaveSetting(m_environmentSettings);
        }

        private void OnSplMeterManagerPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            // Other property changes on the manager are ignored.
            if (args.PropertyName == nameof(ISplMeterManager.SplMeter))
                UpdateEquipmentSettings();
        }

        private void UpdateEquipmentSettings()
        {
            // Takes the new meter's name, or an empty string when no meter is connected. It also
            // clears the serial and the date, which only ReadSplMeter fills from the device.
            m_calibrationSettings.EquipmentSettings.Name = m_splMeterManager?.SplMeter?.Name ?? string.Empty;
            m_calibrationSettings.EquipmentSettings.Serial = string.Empty;
            m_calibrationSettings.EquipmentSettings.CalibrationDate = null;
        }

        private void ReadSplMeter()
        {
            if (m_splMeterManager?.SplMeter != null)
            {
                // A wait cursor is shown while the meter information is read. A missing
                // Information block leaves the serial empty and the date null.
                using (new WaitCursor())
                {
                    m_calibrationSettings.EquipmentSettings.Name = m_splMeterManager.SplMeter.Name;
                    m_calibrationSettings.EquipmentSettings.Serial = m_splMeterManager.SplMeter.Information?.Serial ?? string.Empty;
                    m_calibrationSettings.EquipmentSettings.CalibrationDate = m_splMeterManager.SplMeter.Information?.CalibrationTime;
                }
            }
            else
            {
                // Without a connected meter, all equipment fields are cleared.
                m_calibrationSettings.EquipmentSettings.Name = string.Empty;
                m_calibrationSettings.EquipmentSettings.Serial = string.Empty;
                m_calibrationSettings.EquipmentSettings.CalibrationDate = null;
            }
        }

        /// <summary>
        /// Determines if we are running on a Calibration Workstation
        /// </summary>
        public bool IsSplManagerAvailable => m_splMeterManager != null;

        /// <summary>
        /// SPL Meter manager, if avalaible.
        /// </summary>
        public ISplMeterManager? SplMeterManager => m_splMeterManager;

        /// <summary>
        /// Environmental sensor manager, if avalaible.
        /// </summary>
        public IEnvSensorManager? EnvSensorManager => m_envSensorManager;

        /// <summary>
        /// Calibration settings.
        /// </summary>
        public CalibrationSettings CalibrationSettings => m_calibrationSettings;

        /// <summary>
        /// Generic calibration settings page.
        /// </summary>
        public GenericSetupTabViewModel CalibrationSetupPage => m_calibrationSetupPage;

        /// <summary>
        /// Environment settings page.
        /// </summary>
        public GenericSetupTabViewModel EnvironmentSetupPage => m_environmentSetupPage;

        /// <summary>
        /// Calibration equipment setup page.
        /// </summary>
        public GenericSetupTabViewModel? CalEquipmentSetupPage => m_calEquipmentSetupPage;

        /// <summary>
        /// View Model for the SPL meter.
        /// </summary>
        public ISplMeterViewModel? SplMeterViewModel => m_splMeterManager?.SplMeterViewModel;

        /// <inheritdoc />
        protected override bool OnInitDialog()
        {
            // Clones are stored instead of references, so later edits on the tabs do not alter the
            // saved copies.
            m_savedData = new List<object>{ m_calibrationSettings.Clone(), m_environmentSettings.Clone()};
            if (m_splMeterManager != null)
                m_savedData.Add(m_splMeterManager.Settings.Clone());
            if (m_envSensorManager != null)
                m_savedData.Add(m_envSensorManager.Settings.Clone());
            return true;
        }

        /// <summary>
        /// A close with any button but OK cancels.
        /// </summary>
        public override void Close(ButtonType buttonType)
        {
            base.Close(buttonType);
            // Restoring happens only once the base has actually closed the dialog. For example,
            // Cancel closes it with a non-OK result and triggers OnCancel, while OK keeps the
            // edits.
            if (!IsShown && !Result.IsOK())
                OnCancel();
        }

        private void OnCancel()
        {
            // Restore the settings
            foreach (var data in m_savedData!)
            {
                // Each saved copy goes to the live object of exactly the same runtime type. Values
                // are copied into the existing instances, so the tabs keep their references. This
                // needs OnInitDialog to have run first.
                if (data.GetType() == typeof(CalibrationSettings))
                    CloneHelper.CloneObject(data, m_calibrationSettings);
                else if (data.GetType() == typeof(EnvironmentSettings))
                    CloneHelper.CloneObject(data, m_environmentSettings);
                else if (m_splMeterManager != null && data.GetType() == m_splMeterManager.Settings.GetType())
                    CloneHelper.CloneObject(data, m_splMeterManager.Settings);
                else if (m_envSensorManager != null && data.GetType() == m_envSensorManager.Settings.GetType())
                    CloneHelper.CloneObject(data, m_envSensorManager.Settings);
            }
            // Unhooks the meter manager handler here as well as in Deactivate.
            if (m_splMeterManager != null)
                m_splMeterManager.PropertyChanged -= OnSplMeterManagerPropertyChanged;
        }

        /// <inheritdoc />
        protected override FrameworkElement GenerateView() => new CalibrationSettingsView(this);
    }
}
