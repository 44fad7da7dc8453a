/*
 * Backs the calibration info dialog. It copies the transducer calibrations from the audiometer
 * core's calibration storage into an observable list and projects each one into a
 * CalibrationDataViewModel. It offers delete, print and load-from-file actions, gated by access
 * level and by calibrator mode. The private constructor runs first, so the list exists before
 * either public constructor wraps it. Showing the dialog, importing a file and deleting a
 * calibration all go through UpdateCalibrations, which refreshes the source list and then every
 * projected view model. Close intercepts the Load button, so importing keeps the dialog open, and
 * a successful import makes the reported result OK.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cores.AudCalibration.Views;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

#nullable enable

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// View model for the calibration info dialog.
    /// </summary>
    public class CalibrationInfoViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Reference to the current instance.
        /// </summary>
        public static CalibrationInfoViewModel? Current { get; private set; }

        private readonly ITransducerManager m_transducerManager;
        private readonly IAudiometerCalibrationStorage? m_calibrationStorage;
        /// <summary>
        /// Copy of the storage's calibrations. It stays null when the storage or its list is
        /// missing, and UpdateCalibrations then skips refreshing it.
        /// </summary>
        private readonly ObservableCollection<ITransducerCalibration>? m_calibrations;
        /// <summary>
        /// Projection of m_calibrations built by the public constructors, with one
        /// CalibrationDataViewModel per calibration.
        /// </summary>
        private readonly IObservableCollection<CalibrationDataViewModel> m_calibrationViewModels;
        private CalibrationDataViewModel? m_selectedCalibration;
        private readonly CalibrationSettings? m_calibrationSettings;
        private readonly IAccessManager? m_accessManager;
        /// <summary>
        /// Set after a successful import, which makes TranslateButtonType report OK instead of
        /// Close.
        /// </summary>
        private bool m_isLoaded;

        /// <summary>
        /// This constructor is only for backwards compatibility.
        /// </summary>
        /// <param name="expirationMonths"></param>
        public CalibrationInfoViewModel(int expirationMonths) : this()
        {
            // this() has already filled m_calibrations. Each calibration is projected with a fixed
            // expiration period in months instead of CalibrationSettings, so m_calibrationSettings
            // stays null on this path.
            m_calibrationViewModels = new ConverterObservableCollection<ITransducerCalibration, CalibrationDataViewModel>(m_calibrations, calibration => new CalibrationDataViewModel(calibration, expirationMonths));
            // Preselects the first calibration, or null when there are none.
            m_selectedCalibration = m_calibrationViewModels.FirstOrDefault();
        }

        /// <summary>
        /// Regular constructor.
        /// </summary>
        /// <param name="calibrationSettings"></param>
        public CalibrationInfoViewModel(CalibrationSettings calibrationSettings) : this()
        {
            m_calibrationSettings = calibrationSettings;
            m_calibrationViewModels = new ConverterObservableCollection<ITransducerCalibration, CalibrationDataViewModel>(m_calibrations, calibration => new CalibrationDataViewModel(calibration, m_calibrationSettings));
            m_selectedCalibration = m_calibrationViewModels.FirstOrDefault();
        }

        private CalibrationInfoViewModel()
        {
            // Current always points to the most recently constructed instance.
            Current = this;
            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
            m_calibrationStorage = m_transducerManager.CalibrationStorage;
            // Calibrations are copied only when the storage exists and exposes a list.
            if (m_calibrationStorage?.Calibrations != null)
                m_calibrations = new ObservableCollection<ITransducerCalibration>(m_calibrationStorage.Calibrations);
            // The access manager is optional. When it is absent, the access parts of
            // CanLoadCalibration and CanDeleteCalibration fall back to true.
            m_accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
            DeleteCalibrationCommand = new Command(DeleteCalibration, () => CanDeleteCalibration);
            PrintCalibrationCommand = new Command(printTable => PrintCalibration((bool?)printTable), () => CanPrintCalibration);
            m_title = Resources.CalibrationInfo;
            m_icon = new CalibrationIcon();
            // This runs before IsCalibrator can be set, so the first button set depends only on
            // access level and hardware.
            UpdateButtons();
        }

        /// <summary>
        /// Run at construction time and again when IsCalibrator is set.
        /// </summary>
        private void UpdateButtons()
        {
            // Rebuilds the buttons from scratch so that toggling IsCalibrator can add or remove
            // Load. Close is always present and always last.
            m_buttons.Clear();
            if (CanLoadCalibration)
                m_buttons.Add(new DialogButton(ButtonType.Load));
            m_buttons.Add(new DialogButton(ButtonType.Close));
        }

        private void LoadCalibrationFile()
        {
            // Nothing is refreshed when the import reports failure.
            if (m_transducerManager.ImportCalibration())
            {
                m_isLoaded = true;
                UpdateCalibrations();
            }
        }

        /// <summary>
        /// If showing the dialog, we first update the calibrations.
        /// </summary>
        public override bool IsShown
        {
            set
            {
                base.IsShown = value;
                // The refresh happens only on showing, after the base has handled the change.
                if (value)
                    UpdateCalibrations();
            }
        }

        /// <summary>
        /// Determines if we are showing the dialog from within the calibration wizard
        /// </summary>
        public bool IsCalibrator
        {
            get => m_isCalibrator;
            set
            {
                m_isCalibrator = value;
                UpdateButtons();
            }
        }

        private bool m_isCalibrator;

        /// <summary>
        /// Determines when loading a calibration is allowed.
        /// </summary>
        [SuppressMessage(category: "ReSharper", checkId: "ForCanBeConvertedToForeach")]
        [SuppressMessage(category: "ReSharper", checkId: "LoopCanBeConvertedToQuery")]
        [SuppressMessage(category: "ReSharper", checkId: "ConditionIsAlwaysTrueOrFalse")]
        public bool CanLoadCalibration
        {
            get
            {
                // Loading is refused here only when an access manager exists, its level forbids
                // loading and the dialog is not in calibrator mode. For example, a restricted user
                // inside the calibration wizard still passes this check.
                if (!(m_accessManager?.CurrentAccessLevel.CanLoadCalibration() ?? true) && !IsCalibrator)
                    return false;
                var hardward = m_transducerManager?.Hardware;
                if (hardward == null)
                    return false;
                // Writability is checked on the storage interface of the hardware device, not on
                // m_calibrationStorage. A missing or read-only storage disables loading and,
                // through CanDeleteCalibration, deleting as well.
                var calibrationStorage = hardward.Device.GetInterface<IAudiometerCalibrationStorage>();
                return calibrationStorage is { IsReadOnly: false };
            }
        }

        /// <summary>
        /// Determines when deleting a calibration is allowed.
        /// </summary>
        public bool CanDeleteCalibration => CanLoadCalibration && (IsCalibrator || (m_accessManager?.CurrentAccessLevel.CanDeleteCalibration() ?? true));

        /// <summary>
        /// Determines when printing a calibration is allowed.
        /// </summary>
        public bool CanPrintCalibration => true;

        private void UpdateCalibrations()
        {
            // When m_calibrations is null, the null-conditional call skips both the update and the
            // evaluation of its argument. The view models are refreshed after the source list, so
            // they read current data.
            m_calibrations?.Update(m_calibrationStorage!.Calibrations);
            foreach (var calibration in m_calibrationViewModels)
                calibration.Update();
        }

        /// <summary>
        /// The selected calibration.
        /// </summary>
        public CalibrationDataViewModel? SelectedCalibration
        {
            get => m_selectedCalibration;
            set => SetProperty(value, ref m_selectedCalibration);
        }

        private void DeleteCalibration()
        {
            if (m_selectedCalibration == null)
                return;
            // Deletion goes ahead only after the user answers Yes to a prompt that names the
            // selected transducer.
            if (SuiteProps.QuestionMessageBox($"{Resources.Clear_Calibration} {m_selectedCalibration.Transducer?.LongLocalName}\n\n{Resources.Continue_Question}", null, MessageBoxButton.YesNo))
            {
                m_transducerManager.DeleteCalibration(m_selectedCalibration.Calibration);
                UpdateCalibrations();
            }
        }

        private void PrintCalibration(bool? printTable = false)
        {
            if (m_selectedCalibration == null)
                return;
            // printTable comes from the command parameter, and a null parameter arrives here as
            // null.
            PrintCalibrationDetailsViewModel.Print(printTable);
        }

        /// <inheritdoc />
        protected override ButtonType TranslateButtonType(ButtonType buttonType)
        {
            // The incoming type is ignored: the result is OK once a file has been imported,
            // otherwise Close.
            return m_isLoaded ? ButtonType.OK : ButtonType.Close;
        }

        /// <inheritdoc />
        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            // Load imports a file and leaves the dialog open instead of closing it.
            if (buttonType == ButtonType.Load)
            {
                LoadCalibrationFile();
                return;
            }
            base.Close(buttonType);
        }

        /// <summary>
        /// The main thing we are interested in.
        /// </summary>
        public IObservableCollection<CalibrationDataViewModel> Calibrations => m_calibrationViewModels;

        /// <summary>
        /// Command to delete the selected calibration. 
        /// </summary>
        public ICommand DeleteCalibrationCommand { get; }

        /// <summary>
        /// Command to print the selected calibration.
        /// </summary>
        public ICommand PrintCalibrationCommand { get; protected set; }

        /// <inheritdoc />
        protected override FrameworkElement GenerateView() => new CalibrationInfoView(this);
    }
}
