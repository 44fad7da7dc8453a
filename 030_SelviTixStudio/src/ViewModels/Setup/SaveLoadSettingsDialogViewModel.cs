/*
 * Runs a dialog that either exports chosen module settings to a ".settings" file or imports one.
 * In save mode the constructor builds the rows to pick from and adds select-all and select-none
 * buttons. Each row calls back into Update when its selection changes. Import takes two button
 * presses: the first saves the database, asks for a file and swaps the buttons for a finish button
 * without closing; the second imports and queues application shutdown. Close sends each button to
 * its step and passes on to the base close only when that step reports success.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Data.Common;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Interfaces;
using SelviTix.Studio.Views.Setup;
using Microsoft.Win32;

namespace SelviTix.Studio.ViewModels.Setup
{
    public class SaveLoadSettingsDialogViewModel : BaseDialogViewModel
    {
        #region Constructor

        private const string FileExtension = ".settings";

        #region Members

        private readonly IModuleController m_moduleController;
        private readonly ObservableCollection<SelectedModuleIdViewModel> m_modules = new ObservableCollection<SelectedModuleIdViewModel>();

        #endregion

        /// <summary>
        /// save picks export mode. When defaultModuleIds is given it decides which rows start
        /// ticked; otherwise every row keeps its initial selected state.
        /// </summary>
        public SaveLoadSettingsDialogViewModel(bool save, ModuleId[] defaultModuleIds = null)
        {
            IsSaving = save;
            m_moduleController = SuiteProps.Resolve<IModuleController>();

            // The base button set is cleared so that only the buttons added here are shown.
            m_buttons.Clear();
            if (save)
            {
                m_buttons.Add(new DialogButton(ButtonType.SelectAll, Resources.All) { HorizontalAlignment = HorizontalAlignment.Left, Small = true });
                m_buttons.Add(new DialogButton(ButtonType.SelectNone, Resources.None) { HorizontalAlignment = HorizontalAlignment.Left, Small = true });
            }
            // The export button carries a predicate that is true only while at least one row is
            // selected.
            if (save)
                m_buttons.Add(new DialogButton(ButtonType.ExportSettings, () => m_modules.Any(m => m.IsSelected)) { HorizontalAlignment = HorizontalAlignment.Right });
            else
                m_buttons.Add(new DialogButton(ButtonType.ImportSettings) { HorizontalAlignment = HorizontalAlignment.Right });
            m_buttons.Add(new DialogButton(ButtonType.Cancel) { HorizontalAlignment = HorizontalAlignment.Right });

            m_title = save ? Resources.ExportSettings : Resources.ImportSettings;
            m_icon = new SettingsIcon();

            // Only export needs the module list, so import mode stops here.
            if (!save)
                return;

            SuiteProps.StartWaitCursor();
            // The ModuleId.None row is listed first and shows as the general settings entry.
            m_modules.Add(new SelectedModuleIdViewModel(this) { ModuleId = ModuleId.None });
            foreach (var moduleId in m_moduleController.SettingsManager.GetExportModules())
            {
                // Several export modules can store their settings in the same target. This check
                // keeps one row per StoreSettingsIn result, so two modules mapping to one target
                // give a single row.
                if (!m_modules.Any(m => m.ModuleId == moduleId.StoreSettingsIn()))
                    m_modules.Add(new SelectedModuleIdViewModel(this) { ModuleId = moduleId.StoreSettingsIn() });
            }
            if (defaultModuleIds != null)
            {
                foreach (var module in m_modules)
                {
                    // The selection is replaced rather than merged: a row whose id is not in the
                    // array is unticked, and each change calls back into Update.
                    module.IsSelected = defaultModuleIds.Contains(module.ModuleId);
                }
            }
        }
        #endregion

        #region Properties

        public bool IsSaving { get; }
        
        public IObservableCollection<SelectedModuleIdViewModel> SelectedModules => m_modules;

        #endregion

        protected override bool OnInitDialog()
        {
            if (!base.OnInitDialog())
                return false;
            
            // No special stuff:
            return true;
        }

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            // SelectAll and SelectNone only change the rows and return, so the dialog stays open.
            if (buttonType == ButtonType.SelectAll)
            {
                foreach (var module in m_modules)
                {
                    module.IsSelected = true;
                }
                return;
            }
            
            if (buttonType == ButtonType.SelectNone)
            {
                foreach (var module in m_modules)
                {
                    module.IsSelected = false;
                }
                return;
            }
            
            // When a step is cancelled or fails it returns early and the dialog stays open. Any
            // other button, such as Cancel, goes straight to the base close.
            if (buttonType == ButtonType.ExportSettings)
            {
                if (!Export())
                    return;
            }
            else if (buttonType == ButtonType.ImportSettings)
            {
                if (!ImportStart())
                    return;
            }
            else if (buttonType == ButtonType.ImportFinish)
            {
                if (!ImportFinish())
                    return;
            }

            base.Close(buttonType);
        }

        public override bool IsShown
        {
            set
            {
                base.IsShown = value;
                // The dialog refreshes each time it becomes visible.
                if (value)
                    Update();
            }
        }

        #region Export

        /// <summary>
        /// Returns false if the user cancels the save picker. Otherwise it returns the export
        /// result for the selected ids, in list order.
        /// </summary>
        private bool Export()
        {
            var dlg = new SaveFileDialog
            {
                Title = m_title,
                DefaultExt = FileExtension,
                Filter = $"*{FileExtension}|*{FileExtension}"
            };

            if (dlg.ShowDialog() != true)
                return false;

            SuiteProps.StartWaitCursor();
            return m_moduleController.SettingsManager.Export(dlg.FileName, m_modules.Where(m => m.IsSelected).Select(m => m.ModuleId).ToArray());
        }

        #endregion

        #region Import
        
        #region Start

        private bool ImportStart()
        {
            // Pending database changes are saved first. If that save fails, no file is asked for.
            if (!DatabaseManager.Save(false))
                return false;
                
            var dlg = new OpenFileDialog
            {
                Title = m_title,
                CheckFileExists = true,
                DefaultExt = FileExtension,
                Filter = $"*{FileExtension}|*{FileExtension}"
            };

            if (dlg.ShowDialog() != true)
                return false;

            ImportFilePath = dlg.FileName;
            OnPropertyChanged(nameof(ImportFilePath));
            
            m_buttons.Clear();
            m_buttons.Add(new DialogButton(ButtonType.ImportFinish) { HorizontalAlignment = HorizontalAlignment.Right });
            m_buttons.Add(new DialogButton(ButtonType.Cancel) { HorizontalAlignment = HorizontalAlignment.Right });
            // Tells the view that the button set has changed, so the finish button appears.
            ButtonsUpdated();
            
            // This always returns false, so Close leaves the dialog open until ImportFinish is
            // pressed.
            return false;
        }

        #endregion

        #region Finish

        public string ImportFilePath { get; set; }

        private bool ImportFinish()
        {
            SuiteProps.StartWaitCursor();
            if (!m_moduleController.SettingsManager.Import(ImportFilePath))
                return false;

            // CloseApplication is queued on the current dispatcher, so it runs only after this
            // call and the base close have returned.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                m_moduleController.CloseApplication();
            }));

            return true;
        }
        #endregion
        #endregion //Import

        public ICommand EditClientCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new SaveLoadSettingsDialogView(this);
        }
    }
}
