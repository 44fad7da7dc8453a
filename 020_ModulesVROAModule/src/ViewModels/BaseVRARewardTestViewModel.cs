/*
 * Runs a visual reinforcement audiometry test with rewards: it sets up the audiometer's signal and
 * masking channels when activated, tracks whether a real tone or a no-sound trial (NST) is being
 * presented, and switches auxiliary noise to follow presentation. It also picks and plays reward
 * videos, either on local screens or through a remote server, and stores or deletes threshold
 * points on audiogram curves in the shared data set. Activate must run before anything is
 * presented, because PlaySignal does nothing while the model is inactive. Presentation also
 * requires IsVRAStarted, because the IsSignalPresented setter is gated by IsTestActionEnabled. The
 * flags m_isNoSoundSignalPresented and base.IsSignalPresented together form the public
 * IsSignalPresented. IsDoubleBlind decides whether monitors, indicators and audibility reveal a
 * trial. Keyboard commands arrive through CommandExecuter and reach the same methods as the UI
 * commands.
 */
#region Using directives
using InputType = Common.Interfaces.Enums.InputType;
using Common.Config.Suite.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.VROA;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Cores.CoreEx;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROA.AUXControl;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
#endregion

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Passes itself as the IVuMeterHelper to the VuMeterViewModel it creates, and routes the
    /// audiometer's VU callbacks into that model through OnVuLevelChanged.
    /// </summary>
    public class BaseVRARewardTestViewModel : BaseVRATestViewModel, IVuMeterHelper
    {
        /// <summary>
        /// Created on first use in UpdateScreenButtons and afterwards only cleared and refilled, so
        /// views bound to AvailableScreens keep seeing the same collection instance.
        /// </summary>
        private IObservableCollection<ScreenInformation> m_availableScreens;
        /// <summary>
        /// True while a no-sound trial runs. The IsSignalPresented getter ORs it in, so the test
        /// counts as presenting even though nothing is played. It is cleared in Activate and on a
        /// resetting Deactivate.
        /// </summary>
        protected bool m_isNoSoundSignalPresented;
        /// <summary>
        /// Built once on first use in UpdateNSTSignalIndicator, frozen, and then shared by every
        /// audiogram graph.
        /// </summary>
        private Brush m_signalIndicatorBrush;
        /// <summary>
        /// Null means IsDoubleBlind follows the VROA settings; a non-null value is an explicit
        /// override. Activate sets it back to null.
        /// </summary>
        protected bool? m_isDoubleBlind;
        /// <summary>
        /// Three states: null after a reset or on Activate, true after a no-sound trial was
        /// started, false after a real signal was started.
        /// </summary>
        private bool? m_isNSTPlayed;
        /// <summary>
        /// Set to false whenever a presentation of either kind starts.
        /// </summary>
        private bool m_isNSTRevealed;

        /// <summary>
        /// Создание или расширение класса <see cref="BaseVRARewardTestViewModel"/>.
        /// </summary>
        /// <param name="testId"> Идентификатор теста. </param>
        /// <param name="moduleController"> Интерфейс, предоставляющий набор команд управления проигрыванием треков. </param>
        /// <param name="vroaViewModel"> Вью-модель модуля VROA. </param>
        /// <inheritdoc />
        public BaseVRARewardTestViewModel(TestId testId, IModuleController moduleController, VROAViewModel vroaViewModel) : base(testId, moduleController, vroaViewModel)
        {
            // Shared generator used by NextReward in random reward order.
            m_random = new Random();
            // Subscribing here lets OnVuMeterPropertyChanged restore the masking channel once a VU
            // calibration finishes.
            m_vuMeterViewModel = new VuMeterViewModel(this);
            m_vuMeterViewModel.PropertyChanged += OnVuMeterPropertyChanged;

            // Every Store* keyboard command in CommandExecuter executes this command, so they all
            // reach StorePoint(AudStatus).
            StorePointCommand = new GenericManualCommand<AudStatus>(StorePoint);

            // The command only raises the flag that shows the level context menu; the chosen
            // values come back through LevelUnitsCommand.
            LevelContextMenuCommand = new Command(() => { IsLevelContextMenuVisible = true; });
            // Receives an array of up to three unit values; OnLevelUnits applies each non-zero
            // entry.
            LevelUnitsCommand = new GenericCommand<int[]>(OnLevelUnits);

            // Same entry point as the F5 to F8 keys in CommandExecuter; PlayReward ignores the
            // call until VRA is started.
            PresentRewardCommand = new GenericCommand<ScreenSide>(delegate(ScreenSide screenSide)
            {
                PlayReward(screenSide);
            });
            // Calls StopReward with its default, so after stopping a local video the next reward
            // is selected.
            StopRewardCommand = new Command(()=>
            {
                StopReward();
            });

            // The legend command opens the editor preselected on the clicked curve, while the
            // extra action below opens it with no curve.
            EditLegendItemDataCommand = new GenericCommand<ICurveData>(delegate(ICurveData c)
            {
                ShowDataEditor(c);
            });
            ExtraActions.Add(new BaseAction(Resources.DataEditor,
                                            new ManualCommand(delegate
                                            {
                                                ShowDataEditor();
                                            }),
                                            new EditIconLight()));

            // Sets up the masking signal choices for tone masking before any channel configuration
            // in Activate.
            CreateMaskingSignalsViewModel(CustomSignalType.ToneMasking);

            // Fills AvailableScreens once at construction so screen buttons exist before StartVRA
            // or OnSetup refresh them.
            UpdateScreenButtons();
        }

        /// <summary>
        /// Readonly; the constructor assigns it before any reward can be chosen.
        /// </summary>
        private readonly Random m_random;

        /// <summary>
        /// Летим ли мы в слепую (полу-слепую).
        /// </summary>
        public virtual bool IsDoubleBlind
        {
            // Without an override, all three settings must agree. For example, IsDoubleBlind on
            // and EnableNST on but NoSoundTrialsPercent 0 gives false. An assigned value wins
            // until Activate clears the field.
            get { return m_isDoubleBlind ?? (VROASettings.IsDoubleBlind && VROASettings.EnableNST && VROASettings.NoSoundTrialsPercent != 0); }
            set
            {
                // Monitors are updated only when the value really changes, since SetProperty
                // returns false for an equal value.
                if (SetProperty(value, ref m_isDoubleBlind))
                    UpdateSoundMonitors();
            }
        }

        /// <summary>
        /// Bound as the enabled state of the monitor settings action added in AddActionButtons;
        /// UpdateSoundMonitors raises its change notification.
        /// </summary>
        public bool IsMonitoringEnabled { get { return !IsDoubleBlind && !TraditionalRewardsOnlyVRA; } }

        public bool? IsNSTPlayed
        {
            get { return m_isNSTPlayed; }
            set { SetProperty(value, ref m_isNSTPlayed); }
        }

        public bool IsNSTRevealed
        {
            get { return m_isNSTRevealed; }
            set { SetProperty(value, ref m_isNSTRevealed); }
        }

        /// <inheritdoc />
        public override bool IsSoundAudible
        {
            // In double-blind mode audibility follows IsSignalPresented, which also counts a
            // no-sound trial, so the display does not show the tester which kind of trial is
            // running.
            get { return IsDoubleBlind ? IsSignalPresented : base.IsSoundAudible; }
        }

        /// <inheritdoc />
        public override void AddActionButtons()
        {
            // The monitor settings action is added only for traditional audiometry that is not
            // rewards-only, and only when the monitors view model exists. Its Binding takes the
            // enabled state from IsMonitoringEnabled on this instance.
            if (TraditionalAudiometryVRA && !TraditionalRewardsOnlyVRA && VROAViewModel.MonitorsViewModel != null)
                Actions.Add(new BaseAction(Resources.ShowMonitorSettings, new ManualCommand(VROAViewModel.ShowMonitors),
                                           new TransducerIcon
                                               {
                                                   Margin = new Thickness(5, 0, 5, 0)
                                               }, null, new Binding("IsMonitoringEnabled") { Source = this }));

            // The second argument is true only for the bone-conduction pure-tone test id.
            ToolControls = new AuxToolView(this, TestId == TestId.PureToneAudiometryBt);
        }

        #region AUX Control

        /// <summary>
        /// Возвращает объект InputCalibrationSettings - настройки входного калибровочного трека с диска.
        /// </summary>
        public InputCalibrationSettings InputCalibrationSettings { get { return m_audViewModel.InputCalibrationSettings; } }
        ///<summary>
        /// View-model вспомогательного провигрывателя.
        /// </summary>
        public AuxControlViewModel AuxControlViewModel { get { return VROAViewModel.AuxControlViewModel; } }
        /// <summary>
        /// Вспомогательный контрол проигрывания звуков в модуле VROA.
        /// </summary>
        public VROAAuxControl AuxControl { get { return AuxControlViewModel?.AuxControl; } }
        /// <summary>
        /// Возвращает true, если вспомогательный контрол проигрывания звука запущен.
        /// </summary>
        public bool IsAuxActive { get { return AuxControl?.IsAudioActive == true; } }
        /// <summary>
        /// Возвращает true, если вспомогательный контрол проигрывания входного сигнала запущен.
        /// </summary>
        public bool IsAuxInputActive { get { return AuxControl?.IsInputActive == true; } }

        /// <inheritdoc cref="IVRATestViewModel" />
        public void ShowAuxControl()
        {
            // Nothing is shown until a view model exists; ActivateAux creates it on the first
            // activation.
            if(AuxControlViewModel != null)
                SuiteProps.Dialog.ShowDialog(AuxControlViewModel);
        }

        /// <summary>
        /// Called with true at the end of Activate and with false in Deactivate; change
        /// notifications for both active flags are raised on every call.
        /// </summary>
        private void ActivateAux(bool activate)
        {
            // Activation goes ahead only when the AUX control is not already active; an active
            // control is left as it is.
            if (activate && AuxControl?.IsActive != true)
            {
                // The lines that follow read AuxControlViewModel from VROAViewModel again, so they
                // use the instance this call stores there.
                if (AuxControlViewModel == null)
                {
                    // Создаем экземпляр AuxControlViewModel и обновляем список устройств и треков.
                    VROAViewModel.CreateAuxControlViewModel();
                }
                // Deactivation unsubscribes, so each activation subscribes again, also to a view
                // model created before. Unsubscribing first keeps a single handler attached.
                AuxControlViewModel.PropertyChanged -= OnAuxControlViewModelPropertyChanged;
                AuxControlViewModel.PropertyChanged += OnAuxControlViewModelPropertyChanged;

                // Bindings may still hold the value from before creation, so they are told to read
                // AuxControlViewModel again.
                OnPropertyChanged(nameof(AuxControlViewModel));
                // Активируем AUX.
                AuxControlViewModel.ActivateAux();
            }
            else if (!activate)
            {
                // Unsubscribing before DeactivateAux means state changes raised during
                // deactivation no longer reach OnAuxControlViewModelPropertyChanged.
                if (AuxControlViewModel != null)
                    AuxControlViewModel.PropertyChanged -= OnAuxControlViewModelPropertyChanged;
                AuxControlViewModel?.DeactivateAux();
            }

            // Raised even when activation was skipped because the control was already active, so
            // the view always reflects the current state.
            OnPropertyChanged(nameof(IsAuxActive));
            OnPropertyChanged(nameof(IsAuxInputActive));
        }
        #endregion

        #region Activate/Deactivate
        /// <inheritdoc />
        public override void Activate(bool loadDefaults = true)
        {
            // A second Activate while active is ignored, so subscriptions and VU callbacks are not
            // added twice.
            if (IsActive)
                return;

            // BT calibration parameter fix: Monitor module has own devices instances. The device instance saved in the VROA module ViewModel can be out of date
            if (m_audiometer == null || m_audiometer.Hardware != m_audViewModel.Hardware)
            {
                // Проводим полную переинициализацию
                m_audiometer = VROAViewModel.Hardware.Device.GetInterface<IAudiometer>();
                // The second-level commands recompute whether they can execute against the newly
                // fetched audiometer.
                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            // Created lazily because the channel setup below calls CreateOutputChannel on this
            // view model.
            if (m_outputsViewModel == null)
                SetOutputsViewModel();

            if (m_maskingOutputsViewModel == null)
                SetMaskingOutputsViewModel();

            // The base activation runs after the audiometer and both outputs view models exist,
            // and before the channels are configured from cached fields.
            base.Activate(loadDefaults);

            if (m_audiometer != null)
            {
                // Channel and audiometer changes inside this block are grouped until the
                // SuspendUpdate is disposed at its closing brace.
                using (var suspend = new SuspendUpdate(m_audiometer))
                {
                    // Defaults are applied only when the caller asks for them; otherwise the
                    // previous signal type, level and pulse type remain.
                    if (loadDefaults)
                    {
                        SignalType = IVRASettings.DefaultSignalType;
                        Level = AudiometryGeneralSettings.DefaultLevel;
                        PulseType = IVRASettings.DefaultPulseType;
                    }

                    // The device is first put into tone mode, then the view model's AudioMode is
                    // taken from the VRA test setting mapped for the current output type.
                    m_audiometer.AudioMode = AudioMode.Tone;
                    AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);

                    // The cached fields are pushed into the signal channel so the hardware matches
                    // the view model after reactivation.
                    SignalChannel.IsSignalPresented = m_isSignalPresented;
                    SignalChannel.PulseType = m_pulseType;
                    SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                    SignalChannel.SignalType = SignalType;
                    SignalChannel.InputChannel = m_signalChannelSide.Index();
                    SignalChannel.Frequency = m_frequency;
                    SignalChannel.Level = m_level;

                    if (IsMaskingSupported)
                    {
                        MaskingChannel.SignalType = m_maskingSignalType;
                        // Masking always goes to the input opposite the signal side and shares the
                        // signal frequency, but uses the second level.
                        MaskingChannel.InputChannel = m_signalChannelSide.Opposite().Index();
                        MaskingChannel.Frequency = m_frequency;
                        MaskingChannel.Level = m_level2;
                        // Masking is always continuous, whatever pulse type the test signal uses.
                        MaskingChannel.PulseType = PulseType.Continuous;
                        MaskingChannel.IsSignalPresented = m_isMaskingPresented;
                        UpdateMaskingEarside();
                    }

                    m_audiometer.MicrophoneIndex = MicrophoneIndex;
                    SetPulseTiming();

                    m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                    m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
                    UpdateSupportsHighFrequency();

                    // Refreshed while updates are still suspended, so the VU meter sees the final
                    // signal type and side.
                    VuMeterViewModel.Update();
                }

                // This must be done out of suspend update block (else it will not work because VuMeter has the same suspend block inside)
                if (m_audiometer.VuMeter != null)
                {
                    // Old callbacks are removed first so repeated activation registers exactly one
                    // callback per input. All four inputs go to OnVuLevelChanged, which filters by
                    // signal type.
                    m_audiometer.VuMeter.UnRegisterCallbacks();
                    m_audiometer.VuMeter.RegisterCallback(InputType.Usb1, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.Usb2, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.Mic1, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.Mic2, OnVuLevelChanged);
                    // The meter runs only for VU-metered signal types; OnSignalTypeChanged
                    // re-evaluates this when the type changes.
                    m_audiometer.VuMeter.IsActive = SignalType.IsVuMetered();
                }
            }

            // Patient responses are accepted only while active; Deactivate disables them again.
            if (PatientResponse != null)
                PatientResponse.IsEnabled = true;

            if (loadDefaults)
                VRAPlaylistManager.Load();

            ActivateAux(true);

            UpdateSoundMonitors();

            // Both players share one handler. Deactivate removes these subscriptions, which the
            // IsActive guard keeps from being doubled.
            FilePlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
            CdPlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
            UpdateMediaPlayer();

            // The NST state starts fresh on every activation. The double-blind field is written
            // directly, so IsDoubleBlind falls back to the settings without a change notification
            // here.
            IsNSTPlayed = default;
            IsNSTRevealed = m_isNoSoundSignalPresented = false;
            m_isDoubleBlind = null;
        }

        /// <inheritdoc />
        public override void Deactivate(bool resetTest)
        {
            // Deactivating an inactive test does nothing.
            if (!IsActive)
                return;

            // A reset stops the whole VRA session and resets the playlist; otherwise only the
            // current signal is switched off and the session state stays.
            if (resetTest)
            {
                StopVRA();
                VRAPlaylistManager.Reset();
            }
            else
            {
                // This must come before base.Deactivate, because PlaySignal returns early once the
                // test is inactive.
                PlaySignal(false);
            }

            FilePlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
            CdPlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;

            // The meter is switched off and its callbacks removed so no VU readings arrive after
            // deactivation.
            if (m_audiometer?.VuMeter != null)
            {
                m_audiometer.VuMeter.IsActive = false;
                m_audiometer.VuMeter.UnRegisterCallbacks();
            }

            base.Deactivate(resetTest);

            if (PatientResponse != null)
                PatientResponse.IsEnabled = false;

            ActivateAux(false);

            // NST flags are cleared only on reset, so a paused test keeps its trial history until
            // the next Activate.
            if (resetTest)
            {
                IsNSTPlayed = null;
                IsNSTRevealed = IsNoSoundSignalPresented = false;
            }
        }
        #endregion

        #region State

        /// <inheritdoc />
        public override bool TraditionalVRA { get { return true; } }
        /// <summary>
        /// Список доступных экранов.
        /// </summary>
        public IObservableCollection<ScreenInformation> AvailableScreens { get { return m_availableScreens; } }

        /// <summary>
        /// Запускает процесс VRA тестирования.
        /// </summary>
        protected override void StartVRA()
        {
            // EnableAuxMasking does nothing unless IsVRAStarted is true, so it is called after the
            // base start.
            base.StartVRA();
            UpdateScreenButtons();

            // Важно, что бы были уже компенсированы ВСЕ звуки для наушников и свободного поля. i.e. VuMeter проигран.
            EnableAuxMasking(true);
        }

        /// <summary>
        /// Завершает процесс VRA.
        /// </summary>
        protected override void StopVRA()
        {
            // Noise is switched off first, while IsVRAStarted still lets EnableAuxMasking act.
            EnableAuxMasking(false);

            StartRewardResponseTimer(false);

            base.StopVRA();
            // выключить звук при выходе, нужно для свободного поля, чтобы не шумел при закрытом модуле
            PlaySignal(false);
            // Cleared last, after the signal is off, because PlaySignal and the IsSignalPresented
            // setter depend on the started state.
            IsVRAStarted = false;
        }

        /// <inheritdoc />
        protected override void Test(bool test)
        {
            // Test input is ignored unless test actions are enabled, which here also requires a
            // started VRA session.
            if (!IsTestActionEnabled)
                return;

            // Stopping clears the no-sound trial and cancels any delayed signal before the
            // presentation flag is dropped.
            if (!test)
            {
                IsNoSoundSignalPresented = false;
                CancelDelayedSignal();
            }

            // Goes through the overridden setter, which decides between a real signal and a
            // no-sound trial.
            IsSignalPresented = test;
            if (!test)
                IsNoSoundSignalPresented = false;
        }

        /// <summary>
        /// True only for a real tone. For example, during a no-sound trial IsSignalPresented is
        /// true but this is false.
        /// </summary>
        public bool IsActualSignalPresented { get { return IsSignalPresented && !IsNoSoundSignalPresented; } }

        /// <summary>
        /// Проигрывается ли тишина.
        /// </summary>
        public virtual bool IsNoSoundSignalPresented
        {
            get => m_isNoSoundSignalPresented;
            set
            {
                // Side effects run only on a real change. Starting a trial stops the reward
                // response timer and marks it as played and unrevealed. Either way the indicator
                // and the noise follow, and the derived properties are renotified because
                // IsSignalPresented includes this flag.
                if (SetProperty(value, ref m_isNoSoundSignalPresented))
                {
                    if (value)
                    {
                        StartRewardResponseTimer(false);
                        IsNSTRevealed = false;
                        IsNSTPlayed = true;
                    }
                    UpdateNSTSignalIndicator();
                    EnableAuxMasking(value, true);
                    OnPropertyChanged(nameof(IsSignalPresented));
                    OnPropertyChanged(nameof(IsActualSignalPresented));
                    OnPropertyChanged(nameof(IsSoundAudible));
                }
            }
        }

        /// <summary>
        /// This base version always reports no trial, so starting a presentation here always plays
        /// the real signal; derived classes can choose a no-sound trial instead.
        /// </summary>
        protected virtual bool CheckNST()
        {
            return false;
        }

        public override bool IsSignalPresented
        {
            // Either flag counts. For example, base false with a trial running gives true.
            get => base.IsSignalPresented || IsNoSoundSignalPresented;

            set
            {
                if (!IsTestActionEnabled)
                    return;

                // Compared against the combined value, so asking to present while a no-sound trial
                // runs changes nothing.
                if (value == IsSignalPresented)
                    return;

                if (!value)
                {
                    // The trial flag is cleared before the base flag so both parts of the combined
                    // value end up false.
                    IsNoSoundSignalPresented = false;

                    base.IsSignalPresented = value;

                    // Пердача звука в наушниках на пациента
                    if (IsDoubleBlind && VROASettings.MuteTalkBackOnSignal && VROAViewModel.HaveMonitors)
                    {
                        // Once the signal stops in double-blind mode, talk-back to the patient is
                        // re-enabled.
                        var monitors = VROAViewModel.MonitorsViewModel;
                        if (monitors != null)
                            monitors.DisableTalkBack = false;
                    }

                    OnPropertyChanged(nameof(IsSignalPresented));
                    OnPropertyChanged(nameof(IsActualSignalPresented));
                    OnPropertyChanged(nameof(IsSoundAudible));
                    // Auto mode: only noise set to signal length follows the stop.
                    EnableAuxMasking(false, true);
                }
                else
                {
                    // Пердача звука в наушниках на пациента
                    if (IsDoubleBlind && VROASettings.MuteTalkBackOnSignal && VROAViewModel.HaveMonitors)
                    {
                        var monitors = VROAViewModel.MonitorsViewModel;
                        if (monitors != null)
                            monitors.DisableTalkBack = true;
                    }

                    // Any new presentation, real or silent, stops the reward response timer first.
                    StartRewardResponseTimer(false);

                    // For a no-sound trial the base flag stays false; the IsNoSoundSignalPresented
                    // setter raises the notifications and starts signal-length noise.
                    if (CheckNST())
                    {
                        IsNSTRevealed = false;
                        IsNSTPlayed = true;
                        IsNoSoundSignalPresented = true;
                    }
                    else
                    {
                        if (base.IsSignalPresented == false)
                        {
                            // Marks the start of a real presentation, as opposed to a no-sound
                            // trial.
                            IsNSTRevealed = false;
                            IsNSTPlayed = false;
                            EnableAuxMasking(value, true);
                            base.IsSignalPresented = value;
                            OnPropertyChanged(nameof(IsSignalPresented));
                            OnPropertyChanged(nameof(IsActualSignalPresented));
                            OnPropertyChanged(nameof(IsSoundAudible));
                            EnableAuxMasking(value, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Проиграть или нет сигнал согласно полю isPlaying.
        /// </summary>
        /// <param name="value"> True - проиграть; False - нет. </param>
        protected override void PresentSignal(bool value)
        {
            // Media signal types also drive the selected player: presenting starts playback, and
            // withdrawing stops the test and the player. The base presentation always runs
            // afterwards.
            if (SignalChannel.SignalType.IsMedia())
            {
                if (value)
                    MediaPlayerViewModel.Play();
                else
                {
                    Stop();
                    MediaPlayerViewModel.Stop(false);
                }
            }
            base.PresentSignal(value);
        }

        /// <summary>
        /// Проигрывание сигнала.
        /// </summary>
        /// <param name="play"> Сигнал по умолчанию. </param>
        /// <param name="isNST"> Сигнал unmasked. </param>
        protected void PlaySignal(bool play, bool isNST = false)
        {
            // Ignored while inactive; Deactivate relies on calling it before the base
            // deactivation.
            if (!IsActive)
                return;

            // Selects which of the two flags to drive, so a no-sound trial can be switched without
            // touching the real signal.
            if (isNST)
                IsNoSoundSignalPresented = play;
            else
                IsSignalPresented = play;
        }

        /// <summary>
        /// The indicator is only touched outside double-blind mode, so a blinded tester gets no
        /// visual hint of a no-sound trial.
        /// </summary>
        private void UpdateNSTSignalIndicator()
        {
            if (!IsDoubleBlind)
            {
                if (m_signalIndicatorBrush == null)
                {
                    // Half-transparent, with alpha 128 of 255.
                    m_signalIndicatorBrush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 255));
                    // A frozen brush cannot change, so one instance can be shared by every graph.
                    m_signalIndicatorBrush.Freeze();
                }

                // Every audiogram graph shows the brush while a trial runs and none otherwise.
                for (int i = 0; i < m_audiogramGraph.Length; i++)
                    m_audiogramGraph[i].SignalIndicatorBrush = m_isNoSoundSignalPresented ? m_signalIndicatorBrush : null;
            }
        }

        /// <summary>
        /// Noise follows these rules, and nothing happens when VRA is not started or no aux view
        /// model exists. With NoiseType None, only a manual off turns noise off. In auto mode, only
        /// signal-length noise follows the enable value. A manual on enables All noise, and
        /// signal-length noise only while a signal is presented; a manual off always disables. For
        /// example, StartVRA with All turns noise on, and a later auto call at a signal start
        /// leaves it on.
        /// </summary>
        private void EnableAuxMasking(bool enable, bool auto = false)
        {
            if (!IsVRAStarted || AuxControlViewModel == null)
                return;

            if (AuxControlViewModel.AuxSettings.NoiseType == AuxNoiseType.None)
            {
                if (!enable && !auto)
                    AuxControlViewModel.IsNoiseEnabled = false;
            }
            else
            {
                // Автоматическое выключение, при проигрывания сигнала/NST
                if (auto)
                {
                    if (AuxControlViewModel.AuxSettings.NoiseType == AuxNoiseType.SignalLength)
                        AuxControlViewModel.IsNoiseEnabled = enable;
                }
                else if (enable)
                {
                    if (AuxControlViewModel.AuxSettings.NoiseType == AuxNoiseType.All && IsVRAStarted || AuxControlViewModel.AuxSettings.NoiseType == AuxNoiseType.SignalLength && IsSignalPresented)
                        AuxControlViewModel.IsNoiseEnabled = true;
                }
                else
                    AuxControlViewModel.IsNoiseEnabled = false;
            }
        }

        #region Override BaseAudiometryTestViewModel
        /// <inheritdoc />
        protected override void UpdateFrequency(int frequency)
        {
            // The aux control tracks the test frequency so its output matches the tone being
            // tested.
            base.UpdateFrequency(frequency);
            if (AuxControl != null)
                AuxControl.Frequency = frequency;
        }
        #endregion

        #endregion

        /// <inheritdoc />
        public override Earside SignalChannelSide
        {
            get { return base.SignalChannelSide; }
            set
            {
                // Channels are rewired only on a real change. A player's ChannelSide change comes
                // back here through OnMediaPlayerViewModelPropertyChanged, and this check ends
                // that round trip once the sides match.
                if (value != m_signalChannelSide)
                {
                    base.SignalChannelSide = value;
                    // Input channels follow the effective side, while the VU meter and players get
                    // the raw side.
                    SignalChannel.InputChannel = EffectiveSignalChannelSide.Index();
                    MaskingChannel.InputChannel = EffectiveSignalChannelSide.Opposite().Index();
                    VuMeterViewModel.SignalChannelSide = m_signalChannelSide;
                    FilePlayerViewModel.ChannelSide = CdPlayerViewModel.ChannelSide = m_signalChannelSide;
                }
            }
        }
        #region Events

        protected override void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            // With auto record on, a level change or a presentation start while the signal is on
            // stores a NotHeard point. For example, each level step during a presentation records
            // the new level.
            switch (agrs.PropertyName)
            {
                case nameof(ISignalChannel.Level):
                    if (SignalChannel.IsSignalPresented && IsAutoRecordEnabled)
                        StorePoint(AudStatus.NotHeard);
                    break;
                case nameof(ISignalChannel.IsSignalPresented):
                    if (SignalChannel.IsSignalPresented && IsAutoRecordEnabled)
                        StorePoint(AudStatus.NotHeard);
                    break;
                case nameof(ISignalChannel.OutputChannel):
                    // A change of output transducer can switch free-field binaural scoring to both
                    // ears.
                    UpdateVROATransducerType();
                    break;
            }

            // The base handler runs after this class's handling.
            base.OnMainChannelPropertyChanged(sender, agrs);
        }

        protected override void OnSignalTypeChanged()
        {
            // A signal type change first stops the current presentation, then turns the VU meter
            // on or off for the new type.
            PlaySignal(false);
            if (m_audiometer?.VuMeter != null)
                m_audiometer.VuMeter.IsActive = SignalType.IsVuMetered();
            m_vuMeterViewModel.Update();
        }

        private void OnVuMeterPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // When a calibration ends, the masking channel gets back its effective type and
            // presentation state. For example, binaural level with the signal on presents masking
            // even if masking is off.
            if (args.PropertyName == nameof(VuMeterViewModel.IsCalibrating))
            {
                if (!VuMeterViewModel.IsCalibrating)
                {
                    MaskingChannel.SignalType = EffectiveMaskingSignalType;
                    MaskingChannel.IsSignalPresented = ((IsLevelBinaural && IsSignalPresented) || IsMaskingPresented);
                }
            }
        }
        protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(VRACommonSettings.FFBinaural):
                    // With a free-field transducer and FF binaural turned on, the ear side is
                    // forced to both; the same rule runs on output changes through
                    // UpdateVROATransducerType.
                    if (SignalChannel?.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural)
                        Earside = Earside.Both;
                    break;
                case nameof(VROASettings.EnableNST):
                case nameof(VROASettings.NoSoundTrialsPercent):
                // These three settings make up the IsDoubleBlind default, so bindings and monitors
                // are refreshed.
                case nameof(VROASettings.IsDoubleBlind):
                    OnPropertyChanged(nameof(IsDoubleBlind));
                    UpdateSoundMonitors();
                    break;
            }

            base.OnVROASettingsPropertyChanged(sender, e);
        }

        private void OnMediaPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the file and CD player models are subscribed; changes from an inactive player
            // are ignored.
            var viewModel = sender as MediaPlayerViewModel;
            if (!viewModel.IsActive)
                return;
            switch (args.PropertyName)
            {
                case nameof(MediaPlayerViewModel.Playlist):
                    VuMeterViewModel.Update();
                    break;
                case nameof(MediaPlayerViewModel.SelectedTrack):
                    // Choosing another track stops the current presentation.
                    PlaySignal(false);
                    break;
                case nameof(MediaPlayerViewModel.ChannelSide):
                    // The player's channel side becomes the test's signal side.
                    SignalChannelSide = viewModel.ChannelSide;
                    break;
                case nameof(MediaPlayerViewModel.IsPlaying):
                    if (viewModel.IsPlaying)
                        IsSignalPresented = true;
                    break;
            }
        }

        private void OnAuxControlViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AuxControlViewModel.NoiseType):
                    // NoiseType changes re-run the manual rule with IsVRAStarted, which only has
                    // an effect while started, so in practice it means enable.
                    EnableAuxMasking(IsVRAStarted);
                    break;
                case nameof(AuxControlViewModel.IsAudioActive):
                    OnPropertyChanged(nameof(IsAuxActive));
                    break;
                case nameof(AuxControlViewModel.IsInputActive):
                    OnPropertyChanged(nameof(IsAuxInputActive));
                    break;
            }
        }

        #endregion

        #region ClearData
        /// <summary>
        /// Only the data set is cleared; presentation and reward state stay.
        /// </summary>
        public override void ClearData()
        {
            m_dataSet?.Clear();
        }
        #endregion

        /// <inheritdoc />
        public override bool IsTestActionEnabled
        {
            // Test actions need a started VRA session in addition to the base conditions.
            get { return IsVRAStarted && base.IsTestActionEnabled; }
        }
        #region Video Playing
        /// <summary>
        /// Обработчик завершения проигрывателя видео.
        /// </summary>
        protected override void OnVideoStopped()
        {
            // After a video ends it is stopped, and the next reward is selected when the playlist
            // has reward videos.
            StopVideo();

            // Ручной переход между роликами. Wide режим.
            if (VRAPlaylistManager.SelectedPlaylist.RewardVideos.Any())
                NextReward();
        }

        /// <summary>
        /// Длительность вознаграждения, для проигрывания ролика.
        /// </summary>
        protected virtual TimeSpan RewardTime { get { return TimeSpan.FromSeconds(VROASettings.RewardLength); } }
        /// <summary>
        /// Проиграть отзыв.
        /// </summary>
        protected virtual void PlayReward(ScreenSide screenSide)
        {
            // Rewards are ignored until VRA starts.
            if (!IsVRAStarted)
                return;

            // Calls from other threads are run synchronously on the UI thread, and the outer call
            // then returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() => PlayReward(screenSide)));
                return;
            }

            // For local presentation, a running video is stopped and the selection advanced only
            // if one was playing. The chosen screen then plays for RewardTime; a RewardLength of 5
            // gives 5 seconds.
            if (VRACommonSettings.IsLocalPresentation)
            {
                var wasPlaying = IsVideoPlaying;

                StopVideo();

                if (wasPlaying)
                    NextReward();

                // Играет всё виде на устройстве с нужного окна.
                PlayVideo(screenSide, RewardTime);
                IsVideoPlaying = true;
            }
            else
            {
                // The remote server gets only the file name of the selected path plus the length
                // in seconds. The selection advances even when no server is set.
                if (VRAPlaylistManager.SelectedPath != null)
                    RemoteServer?.ShowReward(screenSide, Path.GetFileName(VRAPlaylistManager.SelectedPath.LocalPath), VROASettings.RewardLength);
                LastPlayedReward = VRAPlaylistManager.SelectedReward;
                // Ручной переход между роликами. Narrow режим.
                NextReward();
            }
        }

        /// <summary>
        /// Остановить отзыв.
        /// </summary>
        /// <param name="moveNext">Перейти к сл. отзыву.</param>
        protected virtual void StopReward(bool moveNext = true)
        {
            // Only local presentation is stopped here; remote presentation is not affected.
            if (!IsVRAStarted)
                return;

            if (VRACommonSettings.IsLocalPresentation)
            {
                StopVideo();

                if (moveNext)
                    NextReward();
            }
        }

        /// <summary>
        /// Перейти к следующему reward-роликов.
        /// </summary>
        protected void NextReward(VRARewardOrder? order = null)
        {
            // Like PlayReward, the work is moved onto the UI thread because the playlist selection
            // is changed.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() => NextReward(order)));
                return;
            }

            // A missing playlist or one without reward videos leaves the selection as it is.
            var collection = VRAPlaylistManager.SelectedPlaylist?.RewardVideos;
            if (collection == null || !collection.Any())
                return;

            // An explicit order overrides the setting; the random branch passes Consecutive when
            // it gives up.
            switch (order ?? VROASettings.RewardOrder)
            {
                case VRARewardOrder.Random:
                    // One retry if the random pick equals the current reward; if it still matches,
                    // the code falls back to consecutive order. For example, with a single video
                    // both picks match, consecutive order gives (0+1)%1 = 0, and the same video is
                    // selected again.
                    var next = collection.ElementAt(m_random.Next(0, collection.Count()));
                    if (next?.RewardVideoPathUri == VRAPlaylistManager?.SelectedPath)
                        next = collection.ElementAt(m_random.Next(0, collection.Count()));

                    // If still the same, then just try a next reward in sequence
                    if (VRAPlaylistManager.SelectedPath == next.RewardVideoPathUri)
                        NextReward(VRARewardOrder.Consecutive);
                    else
                    {
                        VRAPlaylistManager.LastReward = LastPlayedReward;
                        VRAPlaylistManager.SelectedReward = next;
                    }
                    break;
                case VRARewardOrder.Consecutive:
                    // The next index wraps around. For example, with three videos and the current
                    // one at index 2, (2+1)%3 = 0 picks the first.
                    var index = collection.IndexOf(collection.FirstOrDefault(x => object.Equals(x.RewardVideoPathUri, VRAPlaylistManager.SelectedPath)));
                    index = (index + 1) % collection.Count;

                    next = collection.ElementAt(index);
                    VRAPlaylistManager.LastReward = LastPlayedReward;
                    VRAPlaylistManager.SelectedReward = next;
                    break;
                case VRARewardOrder.SameAlways:
                    // The selection stays the same; only the last reward is recorded.
                    VRAPlaylistManager.LastReward = LastPlayedReward;
                    break;
            }
        }
        #endregion

        #region Screen helpers
        /// <summary>
        /// Called at construction, on StartVRA and when setup closes.
        /// </summary>
        private void UpdateScreenButtons()
        {
            if (m_availableScreens == null)
                m_availableScreens = new ObservableCollection<ScreenInformation>();

            m_availableScreens.Clear();

            if (VRACommonSettings.IsLocalPresentation)
            {
                // Locally, only assigned screens are listed, ordered by screen side.
                foreach (var screen in ScreenSettings.Screens.Where(s => s.IsAssigned()).OrderBy(s => s.ScreenSide))
                    m_availableScreens.Add(new ScreenInformation(screen.ScreenSide));
            }
            else
            {
                // Remotely, the screens reported by the server are listed as given.
                if (m_remoteScreens != null)
                {
                    foreach (var sideOfScreen in m_remoteScreens)
                        m_availableScreens.Add(new ScreenInformation(sideOfScreen));
                }
            }

            // When at least one screen exists, an All entry is added unless one is already there;
            // with no screens the list stays empty.
            if (m_availableScreens.Any())
            {
                // Если не был добавлен экран для отображения любого окна
                if (!m_availableScreens.Any(s => s.ScreenSide == ScreenSide.All))
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.All));
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Each non-zero entry sets one setting, in the order units, up step, down step. For
        /// example, [5, 0, 10] sets units to 5, leaves the up step and sets the down step to 10; a
        /// null array changes nothing.
        /// </summary>
        private void OnLevelUnits(int[] units)
        {
            if (units == null)
                return;

            if (units.Length >= 1 && units[0] != 0)
                AudiometryGeneralSettings.LevelUnits = units[0];
            if (units.Length >= 2 && units[1] != 0)
                AudiometryGeneralSettings.LevelUnitUpStep = units[1];
            if (units.Length >= 3 && units[2] != 0)
                AudiometryGeneralSettings.LevelUnitDownStep = units[2];
        }
        /// <summary>
        /// Same rule as the FF binaural branch of OnVROASettingsPropertyChanged, applied when the
        /// output channel changes.
        /// </summary>
        private void UpdateVROATransducerType()
        {
            if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural)
                Earside = Earside.Both;
        }
        /// <summary>
        /// Empty here; derived classes override it, and the class calls it with false whenever a
        /// presentation starts or stops.
        /// </summary>
        protected virtual void StartRewardResponseTimer(bool start = true)
        {
        }
        #endregion

        #region Audiometry overrides

        #region Audiometry Curve-Data

        /// <summary>
        /// The curve is looked up by ear, selected transducer, audio mode, threshold type and aided
        /// state. When create is set and none exists, a curve is built from the current channel
        /// state, subscribed for collection changes and added to the data set.
        /// </summary>
        public virtual AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create = false)
        {
            var audiogram = m_dataSet.GetAudiogram(earside, OutputsViewModel.SelectedOutputViewModel.Transducer, AudioMode, ThresholdType.Threshold, m_isAided);

            if (audiogram == null && create)
            {
                audiogram = m_dataSet.CreateCurve();
                audiogram.AudioMode = m_audioMode;
                audiogram.Signal = SignalChannel.SignalType;
                audiogram.IsPulsed = SignalChannel.PulseType.IsPulsed();
                audiogram.ThresholdType = ThresholdType.Threshold;
                audiogram.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
                audiogram.Earside = earside;
                audiogram.IsAided = m_isAided;
                audiogram.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
                DataSet.Add(audiogram);
            }

            return audiogram;
        }

        /// <summary>
        /// A curve is deleted only if it is non-null, allowed by CanDeleteCurve and actually
        /// removed; the cast expects an AudiometryCurveData.
        /// </summary>
        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            return curveData != null && CanDeleteCurve(curveData) && DataSet.Remove((AudiometryCurveData)curveData);
        }

        /// <summary>
        /// A point can be deleted only when it matches both the channel's frequency and level on
        /// the current ear's curve.
        /// </summary>
        protected override bool CanDeletePoint()
        {
            var audiogram = GetCurrentAudiogram(Earside, false);
            return audiogram != null && audiogram.Any(n => n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level);
        }

        /// <summary>
        /// Matches on the rounded frequency only; the level is not compared.
        /// </summary>
        public bool CanDeletePoint(Point point, Earside earside)
        {
            var frequncy = RoundFrequency(point.X);
            RoundLevel(point.Y);

            var audiogram = GetCurrentAudiogram(earside, false);
            return audiogram != null && audiogram.Any(n => n.Frequency == frequncy);
        }

        /// <summary>
        /// Removes the point at the channel's frequency and level, then drops the curve from the
        /// data set once it is empty.
        /// </summary>
        protected override bool DeletePoint()
        {
            if (!base.CanDeletePoint())
                return false;

            var audiogram = GetCurrentAudiogram(Earside, false);
            if (audiogram == null)
                return false;

            var result = audiogram.Remove(audiogram.First(n => n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level));
            if (audiogram.Count == 0)
                DataSet.Remove(audiogram);

            DeletePointCommand.Update();

            return result;
        }

        /// <summary>
        /// Graph clicks can require Ctrl to be held. The coordinates are rounded to a frequency and
        /// a whole level before deletion.
        /// </summary>
        public void DeletePoint(Point point, Earside earside, bool needCtrlKey = false)
        {
            if (needCtrlKey && !KeyboardHelper.IsCtrlDown)
                return;

            var frequency = RoundFrequency(point.X);
            var level = (int)RoundLevel(point.Y);

            DeletePoint(earside, frequency, level);
        }

        /// <summary>
        /// Unlike the keyboard version, a curve left empty is removed only if it has no ExtraData.
        /// </summary>
        private void DeletePoint(Earside earside, int frequency, int level)
        {
            var audiogram = GetCurrentAudiogram(earside, false);
            if (audiogram == null)
                return;

            audiogram.Remove(frequency, level, !AudiometryViewSettings.ShowUnmaskedPoints);

            if (audiogram.Count == 0 && audiogram.ExtraData == null)
                DataSet.Remove(audiogram);
        }

        /// <summary>
        /// A free-field transducer with ScoreAlwaysAsBinaural stores on both ears. After storing,
        /// the frequency jump strategy moves the test on.
        /// </summary>
        public virtual void StorePoint(AudStatus status)
        {
            var earside = Earside;

            if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
                earside = Earside.Both;

            StorePoint(earside, SignalChannel.Frequency, ToIntLevel(SignalChannel.Level), status);

            ExecuteFrequencyJumpStrategy();
        }

        /// <summary>
        /// Ensures a curve with VRALogData extra data and a point list, and marks it modified.
        /// </summary>
        private AudiometryCurveData GetAudiometryCurveData(Earside earside, bool create = true)
        {
            var audiogram = GetCurrentAudiogram(earside, create);
            if (audiogram != null)
            {
                if (audiogram.ExtraData == null)
                    audiogram.ExtraData = new VRALogData(earside, audiogram.TransducerType);

                audiogram.IsModified = true;

                // Создаем структуру данных лога для записи имени теста, ушного канала, трансдюсера, списка лог-узлов
                if ((audiogram.ExtraData as VRALogData).Points == null)
                    (audiogram.ExtraData as VRALogData).Points = new List<VRAPoint>();
            }

            return audiogram;
        }

        /// <summary>
        /// Without Ctrl, when it is needed, and with MouseSetsCursor on, a click only moves the
        /// test frequency and level. If MouseSetsCursor is off, nothing happens. Otherwise a
        /// NotHeard point is stored.
        /// </summary>
        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            var isControlDown = !needControlToBeDown || KeyboardHelper.IsCtrlDown;

            if (!isControlDown && !VROASettings.MouseSetsCursor)
                return;

            var frequency = RoundFrequency(point.X);
            var level = (int)RoundLevel(point.Y);
            if (!isControlDown)
            {
                Frequency = RoundFrequency(frequency);
                Level = (int)RoundLevel(level);
                return;
            }

            earside = Earside;
            if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
                earside = Earside.Both;

            StorePoint(earside, frequency, level);
        }

        /// <inheritdoc />
        protected AudiometryDataPoint StorePoint(Earside earside, int frequency, int level, AudStatus status = AudStatus.NotHeard)
        {
            // A curve is created if needed; a read-only curve stores nothing and returns null.
            var audiogram = GetCurrentAudiogram(earside, true);
            if (audiogram.IsReadOnly)
                return null;

            // The curve's transducer is replaced when it differs from the current output's
            // transducer.
            if (audiogram.TransducerData?.Transducer == null || !audiogram.TransducerData.Transducer.Equals(OutputsViewModel.Transducer))
                audiogram.TransducerData = new TransducerData(OutputsViewModel.Transducer, earside);

            var masking = MaskingChannel.IsSignalPresented;
            var point   = audiogram.FirstOrDefault(n => n.Frequency == frequency);

            // A level of 999 stores nothing; the existing point at that frequency, if any, is
            // still returned.
            if (level != 999)
            {
                // Each frequency holds at most one point. A new point records Level2 as its
                // masking level only when masking is presented.
                if (point == null) //not contains point on current frequency
                {
                    point = new AudiometryDataPoint
                            {
                                Frequency = frequency,
                                Level = level,
                                MaskingLevel = masking ? (int?)Level2 : null,
                                Status = status
                            };
                    audiogram.Add(point);
                }
                else if (masking || AudiometryViewSettings.ShowUnmaskedPoints)
                    point.SetThreshold(level, status, masking ? (int?)Level2 : null);
                else
                    point.SetUnmaskedThreshold(level, status);
            }

            // Delete availability changes with the stored points.
            DeletePointCommand.Update();

            return point;
        }

        #endregion

        /// <inheritdoc />
        public override void OnSetup(bool setupShown)
        {
            // Opening setup stops the reward without advancing; closing it rebuilds the screens
            // and reloads the playlist.
            if (setupShown)
                StopReward(false);
            else
            {
                UpdateScreenButtons();
                VRAPlaylistManager.Reload();
            }
        }
        #endregion

        #region Events
        #region VU

        protected void OnVuLevelChanged(InputType inputType, double level)
        {
            // A fixed 12.5 is added to every reading, so -20 is shown as -7.5.
            const double VU_ADJUST = 12.5;
            // For the microphone only the selected one is shown, on the left meter.
            if (SignalType == SignalType.Microphone)
            {
                // For the microphone, only the selected microphone's input is shown, on the left
                // meter.
                if (SignalType.ToInputType(MicrophoneIndex) == inputType)
                    m_vuMeterViewModel.VuMeterLevelLeft = level + VU_ADJUST;
            }
            else
            {
                // For other signal types, the type's first input goes to the left meter and the
                // second to the right; other inputs are ignored.
                if (SignalType.ToInputType(0) == inputType)
                    m_vuMeterViewModel.VuMeterLevelLeft = level + VU_ADJUST;
                else if (SignalType.ToInputType(1) == inputType)
                    m_vuMeterViewModel.VuMeterLevelRight = level + VU_ADJUST;
            }
        }

        #endregion

        #endregion
        #region MediaPlayer

        protected MediaPlayerViewModel FilePlayerViewModel => m_audViewModel.FilePlayerViewModel;

        protected MediaPlayerViewModel CdPlayerViewModel => m_audViewModel.CdPlayerViewModel;

        /// <summary>
        /// The CD signal uses the CD player; every other signal type uses the file player.
        /// </summary>
        protected MediaPlayerViewModel MediaPlayerViewModel =>
            SignalType != SignalType.Cd
                ? FilePlayerViewModel
                : CdPlayerViewModel;

        protected IMediaPlayer MediaPlayer => MediaPlayerViewModel?.MediaPlayer;

        public IPlaylist Playlist => MediaPlayerViewModel.Playlist;

        /// <summary>
        /// For file signals, the file player is activated once the audiometer is active. The file
        /// player is always configured without visible controls and with repeat on.
        /// </summary>
        protected override void UpdateMediaPlayer()
        {
            if (SignalType.IsFile())
            {
                if (m_audiometer?.IsActive == true && !m_audViewModel.FilePlayerViewModel.IsActive)
                    m_audViewModel.FilePlayerViewModel.Activate();
            }

            m_audViewModel.FilePlayerViewModel.ShowControls = false;
            m_audViewModel.FilePlayerViewModel.ShowRepeat   = false;
            m_audViewModel.FilePlayerViewModel.Repeat       = true;
        }

        #endregion

        /// <inheritdoc />
        protected override void ShowDataEditor(ICurveData curveData = null)
        {
            // The editor opens on the current ear, transducer and threshold type; high frequencies
            // are shown whenever the range is not Normal.
            var dataEditorViewModel = new AudiometryDataEditorViewModel(m_dataSet, curveData as AudiometryCurveData)
            {
                SelectedEarside	        = Earside,
                SelectedTransducer      = m_outputsViewModel.SelectedOutputViewModel.Transducer,
                SelectedThresholdType   = m_thresholdType,
                ShowHighFrequencies     = FrequencyRange != FrequencyRange.Normal,
            };

            SuiteProps.Dialog.ShowDialog(dataEditorViewModel);
        }

        protected override void CopyToOppositeEar(object curveDataObject)
        {
            var srcCurveData = curveDataObject as AudiometryCurveData;
            // Threshold curves are matched on the same transducer on the other ear; other
            // threshold types are matched with no transducer.
            var dstAudiogram = (srcCurveData.ThresholdType == ThresholdType.Threshold) ? m_dataSet.GetAudiogram(srcCurveData.Earside.Opposite(), srcCurveData.TransducerData.Transducer, srcCurveData.AudioMode, srcCurveData.ThresholdType, srcCurveData.IsAided)
                                                                                : m_dataSet.GetAudiogram(srcCurveData.Earside.Opposite(), null, srcCurveData.AudioMode, srcCurveData.ThresholdType, srcCurveData.IsAided);

            if (dstAudiogram != null)
            {
                // An existing target curve is replaced only after the user confirms; declining
                // leaves both ears as they were.
                if (!SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists))
                    return;

                m_dataSet.Remove(dstAudiogram);
            }

            // The copy is a clone with the opposite ear; the source curve is unchanged.
            var dstCurveData = (AudiometryCurveData)srcCurveData.Clone();
            dstCurveData.Earside = dstCurveData.Earside.Opposite();

            m_dataSet.Add(dstCurveData);
        }

        protected void UpdateSoundMonitors()
        {
            // Without monitors nothing is updated, not even the IsMonitoringEnabled notification.
            if (!VROAViewModel.HaveMonitors)
                return;
            var monitors = VROAViewModel.MonitorsViewModel;
            if (monitors != null)
                monitors.DisableSignals = IsDoubleBlind;
            OnPropertyChanged(nameof(IsMonitoringEnabled));
        }

        #region Commands

        #region CommandExecuter
        /// <inheritdoc />
        public override bool IsReversedInterrupt { get { return false; } }

        /// <summary>
        /// Returns true for commands handled here; any other command is passed to the base, and its
        /// result is returned.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.ToggleActualSignal: //tab
                    // IsReversedInterrupt is false here, so the tab key calls Test(true).
                    Test(!IsReversedInterrupt);
                    break;
                case Commands.PresentUnmaskedSignal: // N
                    // The real signal is stopped, then a no-sound trial is started directly
                    // without CheckNST.
                    IsSignalPresented = false;
                    IsNoSoundSignalPresented = true;
                    break;
                case Commands.PresentSignal: //Alt
                    Test(false);
                    break;
                case Commands.Stop: //3
                    // Stops the test and the reward response timer.
                    Stop();
                    StartRewardResponseTimer(false);
                    break;
                case Commands.CancelDelayedSignal: // Ctrl
                    CancelDelayedSignal();
                    break;
                case Commands.FrequencyUp:
                    FrequencyUpCommand.Execute(null);
                    break;
                case Commands.FrequencyDown:
                    FrequencyDownCommand.Execute(null);
                    break;
                case Commands.DeletePoint:  // ctrl + Backspace
                    // The current frequency and level are used as graph coordinates, then rounded
                    // and deleted on the current ear.
                    DeletePoint(new Point(Frequency, Level), Earside);
                    break;
                case Commands.DeleteCurve:  // ctrl + shift + Backspace
                    // Deletes the current curve for the ear side of the shared audiometry view
                    // model, without creating one.
                    DeleteCurve(GetCurrentAudiogram(m_audViewModel.Earside));
                    break;

                case Commands.StoreNotHeard:
                    // Each status has its own key and goes through the same StorePointCommand.
                    StorePointCommand.Execute(AudStatus.NotHeard);
                    break;
                case Commands.StoreHeard:
                    StorePointCommand.Execute(AudStatus.Heard);
                    break;
                case Commands.StorePointNoResponse:
                    StorePointCommand.Execute(AudStatus.NoResponse);
                    break;
                case Commands.StorePointUncertain:
                    StorePointCommand.Execute(AudStatus.Uncertain);
                    break;
                case Commands.StoreCouldNotTest:
                    StorePointCommand.Execute(AudStatus.CouldNotTest);
                    break;
                case Commands.TogglePulse:
                    PulseType = PulseType.Toggle();
                    break;

                case Commands.AllScreens: // F5
                    // F5 to F8 play the reward on all, right, left or center screens.
                    PlayReward(ScreenSide.All);
                    break;
                case Commands.RightScreen: // F7
                    PlayReward(ScreenSide.Right);
                    break;
                case Commands.LeftScreen: // F6
                    PlayReward(ScreenSide.Left);
                    break;
                case Commands.CenterScreen: // F8
                    PlayReward(ScreenSide.Center);
                    break;

                case Commands.StopScreen: // F9
                    StopReward();
                    break;

                case Commands.StopNotBinValPlayRewardContinues: // F10
                    // Handled the same way as F9.
                    StopReward();
                    break;

                case Commands.RewardVideo: // 1
                    SignalType = SignalType.Microphone;
                    break;
                case Commands.ToggleStartStop: // Ctrl + S
                    // Toggles the VRA session through StartStop.
                    StartStop(true);
                    break;

                case Commands.ToggleEarside: //ctrl + X, on page in db binaural/left/reversed/right order is used
                    SwitchEarsideCommand.Execute(null);
                    break;

                case Commands.ToggleIsMasking: //Z
                    ToggleIsMaskingCommand?.Execute(null);
                    break;

                case Commands.ToggleAuxNoise: // Ctrl + M
                    // The aux noise and input toggles do nothing until an aux view model exists.
                    if(AuxControlViewModel != null)
                        AuxControlViewModel.IsNoiseEnabled = !AuxControlViewModel.IsNoiseEnabled;
                    break;

                case Commands.ToggleAuxInput: // Ctrl + I
                    if (AuxControlViewModel != null)
                        AuxControlViewModel.IsInputEnabled = !AuxControlViewModel.IsInputEnabled;
                    break;

                default:
                    return base.CommandExecuter(command);
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Воспроизвести вознаграждение.
        /// </summary>
        public ICommand PresentRewardCommand { get; }
        /// <summary>
        /// Остановить вознаграждение.
        /// </summary>
        public ICommand StopRewardCommand { get; }
        #endregion
    }
}
