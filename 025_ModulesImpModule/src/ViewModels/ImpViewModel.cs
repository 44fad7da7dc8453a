/*
 * Drives the impedance device for the module. It picks a device source from the saved Device
 * setting or from the hardware manager's selection, and starts and stops that source with
 * activation and with leaving setup. It forwards the source's tymp curves and reflex lines to the
 * two test view models and stamps each returned session with the device name and serial. Source
 * event handlers are attached only while the module is active and a source is set; the ImpSource
 * setter, Activate and Deactivate keep that pairing. ShowTransfer, CanTransfer and ShowLoad are
 * derived from the current source.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Common.Config;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Impedance;
using Common.Data.Impedance.Tympanometry;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Commands;
using Hardware.Impedance;
using Microsoft.Win32;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Setup;
using Common.SuiteTools;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.ModuleInterface;
using Modules.ImpModule.ViewModels.Reflex;
using Modules.ImpModule.ViewModels.Tymp;
using Modules.ImpModule.Views;

namespace Modules.ImpModule.ViewModels
{
    public class ImpViewModel : BaseModuleViewModel
    {     
        private IImpSource m_impSource;
        private readonly GeneralSettings m_generalSettings;
        private readonly ImpSettings m_impSettings;
        private readonly ImpHardwareManager m_hardwareManager;
        private bool m_canTransfer;
        private readonly TympTestViewModel m_tympTestViewModel;
        private readonly ReflexTestViewModel m_reflexTestViewModel;

        public ImpViewModel(Module module) : base(module)
        {
            m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_impSettings = m_moduleController.SettingsManager.GetSetting<ImpSettings>();

            m_hardwareManager = new ImpHardwareManager(m_moduleController.Configuration);

            // A saved device name is used only if it exactly matches an available device;
            // otherwise no source is set until the hardware manager's selection changes.
            if (!String.IsNullOrEmpty(m_impSettings.Device))
            {
                var deviceName = m_hardwareManager.AvailableImps.FirstOrDefault(n => n == m_impSettings.Device);

                if (deviceName != null)
                {
                    ImpSource = m_hardwareManager.GetImp(deviceName);
                }
            }

            Tests.Add(m_tympTestViewModel = new TympTestViewModel(m_moduleController, this));
            Tests.Add(m_reflexTestViewModel = new ReflexTestViewModel(m_moduleController, this));

            SwitchEarsideCommand = new ManualCommand(() => Earside = Earside.Opposite());

            ShownTestSettings = m_impSettings.ShownTestSettings;

            OpenFileCommand = new ManualCommand(OpenFile);
            TransferCommand = new ManualCommand(Transfer);
            m_toolControls = new ControlsView(this);

            m_hardwareManager.PropertyChanged += OnImpHardwareManagerPropertyChanged;
        }


        protected override bool AlwaysClearAllData => true;

        #region COMMANDS
        /// <summary>
        /// Errors from the source's Transfer are shown as a warning instead of leaving the command;
        /// with no source nothing happens.
        /// </summary>
        private void Transfer()
        {
            try
            {
                ImpSource?.Transfer();
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox( e.Message);
            }
        }

        /// <summary>
        /// Routes a new hardware selection through the ImpSource setter, so the old source is
        /// detached and stopped and the new one is subscribed and started under the same rules.
        /// </summary>
        private void OnImpHardwareManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ImpHardwareManager.SelectedImp))
            {
                ImpSource = m_hardwareManager.SelectedImp;
            }
        }

        /// <summary>
        /// Does nothing without a source. The dialog's filter and starting folder come from the
        /// source; on confirmation only the reflex test's data is cleared before the source loads
        /// the file.
        /// </summary>
        private void OpenFile()
        {
            if (m_impSource == null)
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = m_impSource.DataFilter;
            ofd.InitialDirectory = m_impSource.DataPath;
            bool? result = ofd.ShowDialog();

            if (result == true)
            {
                m_reflexTestViewModel.ClearData();
                m_impSource.LoadFile(ofd.FileName);
            }
        }

        #endregion COMMANDS

        /// <summary>
        /// Attaches or detaches the source's event handlers; with a null source it does nothing.
        /// ReadyToTransfer is attached only for sources that report supporting it, but it is
        /// detached unconditionally.
        /// </summary>
        private void SubscribeEvents(bool subscribe)
        {
            if (m_impSource == null)
            {
                return;
            }

            if (subscribe)
            {
                m_impSource.NewTympCurveReady += OnImpSourceNewTympCurveReady;
                m_impSource.NewReflexLineReady += OnImpSourceNewReflexLineReady;
                m_impSource.Error += OnImpSourceError;

                if (m_impSource.SupportReadyToTransferEvent)
                {
                    m_impSource.ReadyToTransfer += OnReadyToTransfer;
                }
            }
            else
            {
                m_impSource.NewTympCurveReady -= OnImpSourceNewTympCurveReady;
                m_impSource.NewReflexLineReady -= OnImpSourceNewReflexLineReady;
                m_impSource.Error -= OnImpSourceError;
                m_impSource.ReadyToTransfer -= OnReadyToTransfer;
            }
        }

        /// <summary>
        /// A source without the ready event can always transfer; one with it can transfer only
        /// after its last ready report was true. Example: with a source set,
        /// SupportReadyToTransferEvent false and m_canTransfer false, the result is true; with no
        /// source it is false whatever m_canTransfer holds.
        /// </summary>
        public bool CanTransfer
        {
            get => m_impSource != null && (!m_impSource.SupportReadyToTransferEvent || m_canTransfer);
            set => SetProperty(value, ref m_canTransfer);
        }

        private void OnReadyToTransfer(bool ready)
        {
            CanTransfer = ready;
        }
        
        /// <summary>
        /// Restricts the ear side controller to a single side before the base activation runs. If
        /// subscribing or Start throws, the handlers are detached again and the error is shown as a
        /// warning.
        /// </summary>
        public override void Activate()
        {
            EarsideController.MakeSingleEarside();

            base.Activate();

            if (m_impSource != null)
            {
                try
                {
                    SubscribeEvents(true);
                    ImpSource.Start();
                }
                catch (Exception e)
                {
                    SubscribeEvents(false);
                    SuiteProps.WarningMessageBox(e.Message);
                }
            }
        }

        /// <summary>
        /// Stops the source. If it reports a serial, any registered hardware-change listener is
        /// told about the device, with the name minus spaces as the identifier (for example "Tymp
        /// A" becomes "TympA"). Handlers are detached last.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            if (m_impSource != null)
            {
                ImpSource.Stop();

                if (!String.IsNullOrEmpty(ImpSource.Serial))
                {
                    INotifyHardwareChanged notifyHardwareChanged = SuiteProps.Resolve<INotifyHardwareChanged>();

                    notifyHardwareChanged?.OnHardwareChanged(this, new HardwareChangedEventArgs(ModuleId.Impedance,
                        ImpSource.Name.Replace(" ", String.Empty),
                        ImpSource.Name, ImpSource.Serial));
                }

                SubscribeEvents(false);
            }
        }
        

        /// <summary>
        /// Hands the curve, which must be a TympCurveData, to the tymp test and stamps the returned
        /// session with the device name and serial. The creation date and group only move forward:
        /// a record time later than the current creation date replaces both, while an earlier or
        /// missing one leaves them unchanged.
        /// </summary>
        private void OnImpSourceNewTympCurveReady(Earside earside, object data, DateTime? recordTime)
        {
            TympDataSet dataSet = m_tympTestViewModel.NewDataAvailable(earside, (TympCurveData)data);

            if (dataSet?.Session != null)
            {
                dataSet.Session.DeviceName = m_impSource?.Name;
                dataSet.Session.DeviceSerial = m_impSource?.Serial;

                if (recordTime.HasValue && dataSet.Session.CreationDate < recordTime.Value)
                {
                    dataSet.Session.CreationDate = recordTime.Value;
                    dataSet.Session.Group = recordTime.Value;
                }
            }
        }
        
        /// <summary>
        /// Same session stamping as the tymp handler, for data cast to ReflexDataLine.
        /// </summary>
        private void OnImpSourceNewReflexLineReady(Earside earside, object data, DateTime? recordTime)
        {
            ReflexDataSet dataSet = m_reflexTestViewModel.NewDataAvailable(earside, (ReflexDataLine)data);

            if (dataSet?.Session != null)
            {
                dataSet.Session.DeviceName = m_impSource?.Name;
                dataSet.Session.DeviceSerial = m_impSource?.Serial;

                if (recordTime.HasValue && dataSet.Session.CreationDate < recordTime.Value)
                {
                    dataSet.Session.CreationDate = recordTime.Value;
                    dataSet.Session.Group = recordTime.Value;
                }
            }
        }

        public IImpSource ImpSource
        {
            get => m_impSource;
            // Setting the same instance is ignored. The old source is detached and stopped before
            // the swap. The new one is subscribed only while active, and started only when active
            // and not showing setup; leaving setup starts it through IsShowingSetup. The derived
            // flags are raised because they read the current source.
            set
            {
                if (value == m_impSource)
                {
                    return;
                }

                if (m_impSource != null)
                {
                    SubscribeEvents(false);
                    m_impSource.Stop();
                }

                m_impSource = value;

                if (IsActive && m_impSource != null)
                {
                    SubscribeEvents(true);
                }

                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowTransfer));
                OnPropertyChanged(nameof(CanTransfer));
                OnPropertyChanged(nameof(ShowLoad));

                if (IsActive && !IsShowingSetup)
                {
                    ImpSource?.Start();
                }
            }
        }
        
        public override bool IsShowingSetup
        {
            get => base.IsShowingSetup;
            // When switching from setup back to the main view with a source set, Start is queued
            // on the current thread's dispatcher so it runs after the base property has changed.
            // The source is captured first, so the queued call starts the source present at this
            // moment.
            set
            {
                if (IsShowingSetup != value)
                {
                    if (!value && ImpSource != null) //zmiana okna z setup na main
                    {
                        IImpSource impSource = ImpSource;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { impSource.Start(); }));
                    }
                }

                base.IsShowingSetup = value;
            }
        }

        public bool ShowTransfer
        {
            // With no source the lifted negation yields null and the result is false; otherwise
            // the button shows only for sources that do not transfer automatically.
            get { return !ImpSource?.DoesAutoTransfer ?? false; }
        }

        public bool ShowLoad
        {
            get { return ImpSource?.CanLoadFiles ?? false; }
        }

        private void OnImpSourceError(string text)
        {
            // A null message falls back to a fixed text; the dialog title is the source's name.
            ModuleController.DialogHelper.ShowMessageBox(m_impSource.Name, text ?? "Tympanometer error");
        }

        public GeneralSettings GeneralSettings => m_generalSettings;

        public ImpSettings ImpSettings => m_impSettings;

        public ImpHardwareManager HardwareManager => m_hardwareManager;
        
        public ManualCommand SwitchEarsideCommand { get; }

        public ManualCommand OpenFileCommand { get; }

        public ManualCommand TransferCommand { get; }

        protected override ISetup GenerateGeneralSetup()
        {
            return new ImpGeneralSetupViewModel(ShownTestSettings, this);
        }
    }
}
