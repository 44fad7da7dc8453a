/*
 * Drives REM microphone calibration on top of the base calibration view model, adding a fixed
 * microphone list, a target level kept in the REM settings, and probe verification. When the core
 * has a probe state monitor, Save sets processing and shows a verifying status. The monitor's
 * events, moved onto the UI dispatcher, then restart the core on connect and, once an ear reports
 * calibrated, store its previous and rollback values and show the verified data. Without a
 * monitor, those values are stored right after a successful save. Activate subscribes to the
 * monitor, Deactivate unsubscribes, and closing is refused while processing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Cores.Core.Rem;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class RemMicCalibrationViewModel : BaseMicCalibrationViewModel
    {
        /// <summary>
        /// Seven microphones offered in this order; AvailableMicrophones returns this same list
        /// instance.
        /// </summary>
        private readonly List<RemHitMics> m_microphones = new List<RemHitMics>(7)
        {
            RemHitMics.AA,
            RemHitMics.SM_1,
            RemHitMics.SM_2,
            RemHitMics.SG_1,
            RemHitMics.SG_2,
            RemHitMics.SG_3,
            RemHitMics.SG_4,
        };

        private readonly GeneralRemSettings m_remSettings;
        private bool m_isProcessing;

        public RemMicCalibrationViewModel(IRemHitCore core, IRemHitCalibration calibration) : base(core, calibration)
        {
            // The settings object is resolved once, and TargetLevel reads and writes it directly.
            m_remSettings = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<RemSettings>().GeneralRemSettings;

            // The view may close only when no save or verification is in progress.
            CanClose = buttonType => !IsProcessing;
        }

        protected RemCore RemCore => RemHitCore as RemCore;

        protected override bool IsProcessing
        {
            get => m_isProcessing;
            set
            {
                // Update runs only on an actual change of the flag.
                if (m_isProcessing == value)
                {
                    return;
                }

                m_isProcessing = value;
                Update();
            }
        }

        protected override void Activate()
        {
            if (RemCore.ProbeStateMonitor != null)
            {
                // Removing before adding leaves one subscription even if Activate runs twice
                // without Deactivate.
                RemCore.ProbeStateMonitor.StateChanged -= OnProbeMonitorStateChanged;
                RemCore.ProbeStateMonitor.StateChanged += OnProbeMonitorStateChanged;
            }

            base.Activate();
            IsProcessing = false;
        }

        protected override void Deactivate()
        {
            if (RemCore.ProbeStateMonitor != null)
            {
                RemCore.ProbeStateMonitor.StateChanged -= OnProbeMonitorStateChanged;
            }

            base.Deactivate();
        }

        /// <summary>
        /// Returns false when the base save returns false or null. With a monitor it returns true
        /// while verification is still pending, and the values are stored later by
        /// UpdateStatusText.
        /// </summary>
        protected override bool? Save(Earside earside)
        {
            IsProcessing = true;
            bool? saveRet = null;
            try
            {
                saveRet = base.Save(earside);

                if (saveRet != true)
                {
                    return false;
                }

                if (RemCore.ProbeStateMonitor != null)
                {
                    // Indexes 0 and 1 are the two ears; only ears covered by the saved earside get
                    // the verifying text.
                    for (var i = 0; i < 2; i++)
                    {
                        if (m_calDataVm[i] != null && EarsideExtensions.Includes(earside, i))
                        {
                            m_calDataVm[i].StatusText = Resources.Verifying + "...";
                        }
                    }
                }
                else
                {
                    // With no monitor there is no verification step, so the values are stored at
                    // once.
                    SavePrevValues(earside);
                    SaveRollbackValues(earside);
                }

                return true;
            }
            finally
            {
                // Runs on every path, including a failed or thrown save; processing stays set only
                // while probe verification of a successful save is pending.
                if (saveRet != true || RemCore.ProbeStateMonitor == null)
                {
                    IsProcessing = false;
                }
            }
        }

        private void OnProbeMonitorStateChanged(IRemProbeStateMonitor.StateChange state, Earside earside,
            IRemProbeStateMonitor remProbeStateMonitor)
        {
            // Events from other threads are re-posted to the UI dispatcher with the same arguments
            // and handled later there.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => OnProbeMonitorStateChanged(state, earside, remProbeStateMonitor)));
                return;
            }

            // Events that arrive after deactivation, including re-posted ones, are dropped.
            if (!IsActive)
            {
                return;
            }

            if (state == IRemProbeStateMonitor.StateChange.Invalid)
            {
                // An invalid probe state stops both ears and ends processing. The status update
                // then stores values only for ears the monitor still reports calibrated.
                m_remCore.Stop(Earside.Both);

                IsProcessing = false;
                UpdateStatusText(earside);

                return;
            }

            if (state == IRemProbeStateMonitor.StateChange.Connected)
            {
                if (remProbeStateMonitor.IsConnected(earside))
                {
                    // Both ears are restarted once the ear named in the event is connected.
                    m_remCore.Start(false, Earside.Both);
                }
            }
            else if (state == IRemProbeStateMonitor.StateChange.Validated)
            {
                UpdateStatusText(earside);

                // Processing stays set, and closing stays blocked, until the ear is ready.
                if (remProbeStateMonitor.IsReady(earside))
                {
                    IsProcessing = false;
                }
            }
        }

        /// <summary>
        /// A null earside means both ears are checked.
        /// </summary>
        private void UpdateStatusText(Earside? saveEarside)
        {
            if (RemCore.ProbeStateMonitor == null)
            {
                return;
            }

            for (var i = 0; i < 2; i++)
            {
                if ((saveEarside == null || EarsideExtensions.Includes(saveEarside.Value, i))
                    && m_calDataVm[i] != null)
                {
                    // Only ears showing a status, such as the pending verification text, are
                    // updated, and stored once calibrated.
                    if (!string.IsNullOrEmpty(m_calDataVm[i].StatusText))
                    {
                        var earside = EarsideExtensions.ToEarside(i);
                        // A null calibrated state counts as not calibrated, so nothing is stored.
                        if (RemCore.ProbeStateMonitor.IsCalibrated(earside).GetValueOrDefault())
                        {
                            SavePrevValues(EarsideExtensions.ToEarside(i));
                            SaveRollbackValues(EarsideExtensions.ToEarside(i));
                            // Shows the AC serial and the AC and BC values with one decimal place
                            // in the current culture; in en-US, 1234.56 shows as "1,234.6".
                            m_calDataVm[i].StatusText =
                                $"{Resources.Verified}: {m_calibration.GetSerial(earside, RemHitCalibrationType.Ac)}, {m_calibration.GetCalValue(earside, RemHitCalibrationType.Ac):N1}, {m_calibration.GetCalValue(earside, RemHitCalibrationType.Bc):N1}";
                        }
                    }
                }
            }
        }

        public override double TargetLevel
        {
            get => m_remSettings.CalibrationSignalLevel;
            set
            {
                // The exact comparison skips the settings write and the change notification when
                // the value is unchanged.
                if (value == m_remSettings.CalibrationSignalLevel)
                {
                    return;
                }

                m_remSettings.CalibrationSignalLevel = value;
                OnPropertyChanged();
            }
        }

        public override List<RemHitMics> AvailableMicrophones => m_microphones;

        protected override FrameworkElement GenerateView()
        {
            // The view is built around this view model instance.
            return new RemMicCalibrationView(this);
        }
    }
}
