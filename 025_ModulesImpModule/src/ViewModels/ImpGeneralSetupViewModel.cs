/*
 * Builds the impedance module's general setup: a first tab holding a Device selector over the
 * available devices, plus the selected device's own settings. The device settings list is filled
 * from the hardware manager's current selection at construction. It is refilled whenever
 * SelectedImp changes, so the tab shows at most one settings object, that of the current device.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Setup;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Localization.Properties;
using Hardware.Impedance;
using Modules.BaseModule.ViewModels.Setup;

namespace Modules.ImpModule.ViewModels
{
    public class ImpGeneralSetupViewModel : GeneralModuleSetup
    {
        private readonly ImpViewModel m_impViewModel;
        private readonly IObservableCollection<ISettings> m_hwSettings = new CollectionSafetyWrapper<ISettings>(new SynchronousObservableCollection<ISettings>());

        public ImpGeneralSetupViewModel(ShownTestSettings shownTestSettings, ImpViewModel impViewModel) : base(shownTestSettings, impViewModel, MakeHelpTopic("Imp"))
        {
            m_impViewModel = impViewModel;

            ISettings impSettings = HardwareManager.SelectedImp?.Settings;

            if (impSettings != null)
            {
                m_hwSettings.Add(impSettings);
            }

            HardwareManager.PropertyChanged += OnHardwareManagerPropertyChanged;

            // Inserted at index 0 so this tab comes before any tabs the base class already added.
            // The tab receives the same m_hwSettings instance, so later refills show up in it.
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, null, new SettingsIcon(), m_hwSettings, new List<ISettingViewModel>
            {
                new ExternalSettingViewModel("Device", impViewModel.ImpSettings, SettingsViewModelFactory.Resources, Converter, HardwareManager.AvailableImps.Cast<object>().ToList())
            })
            {
                ReverseOrder = true
            });

        }

       
        private ImpHardwareManager HardwareManager => m_impViewModel.HardwareManager;

        private void OnHardwareManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs agrs)
        {
            if (agrs.PropertyName == nameof(HardwareManager.SelectedImp))
            {
                // Cleared before adding so a device change replaces the old settings rather than
                // appending to them; a null selection leaves the list empty.
                if (m_hwSettings.Any())
                {
                    m_hwSettings.Clear();
                }

                ISettings impSettings = HardwareManager.SelectedImp?.Settings;

                if (impSettings != null)
                {
                    m_hwSettings.Add(impSettings);
                }
            }
        }

        /// <summary>
        /// Display text for device entries; null stays null.
        /// </summary>
        private object Converter(object o)
        {
            return o?.ToString();
        }
    }
}
