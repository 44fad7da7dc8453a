/*
 * Shows and lets the user edit the microphone calibration for each ear side: a reference value, a
 * tube value and a serial number, read from and written back to an IRemHitCalibration. Activate
 * loads the current values. Each numeric property copies its value into a text property formatted
 * "N1", and OnOK parses that text back, writes every enabled side with one shared timestamp and
 * calls Save. When a probe state monitor exists, it decides which sides are enabled. It also
 * drives the status text: "Verifying..." is shown after a device save and replaced by a verified
 * summary once the monitor reports that side calibrated. OnOK returns false on every path.
 */
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Icons;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class RemMicManualEnterDialogViewModel : Seldavex.MvvmTools.Interfaces.BaseDialogViewModel
    {
        private readonly IRemHitCalibration m_remCalibration;
        private string m_leftRefText;
        private string m_leftTubeText;
        private string m_rightRefText;
        private string m_rightTubeText;
        private string m_leftSerial;
        private string m_rightSerial;
        private readonly IRemProbeStateMonitor m_probeStateMonitor;
        /// <summary>
        /// Slot 0 holds the left status and slot 1 the right status. A null or empty entry means no
        /// verification is pending for that side, so UpdateStatusText leaves it alone.
        /// </summary>
        private readonly string[] m_statusText = new string[2] { null, null };
        /// <summary>
        /// These hold NaN until Activate loads the stored calibration values.
        /// </summary>
        private double m_leftRef = double.NaN;
        private double m_leftTube = double.NaN;
        private double m_rightRef = double.NaN;
        private double m_rightTube = double.NaN;


        public RemMicManualEnterDialogViewModel(IRemCore remCore, IRemHitCalibration remCalibration)
        {
            m_remCalibration = remCalibration;
            m_buttons = new List<DialogButton> { new DialogButton(ButtonType.Save), new DialogButton(ButtonType.Cancel) };
            m_title = Resources.Microphone_Calibration;
            m_icon = new CalibrationIcon();

            // remCore may be null. The monitor is then null, which makes both sides count as
            // enabled and skips all event handling and status text.
            m_probeStateMonitor = remCore?.ProbeStateMonitor;
        }

        /// <summary>
        /// With no monitor every side is editable. Otherwise a side is enabled only while its probe
        /// reports ready.
        /// </summary>
        public bool IsLeftEnabled => m_probeStateMonitor == null || m_probeStateMonitor.IsReady(Earside.Left);
        public bool IsRightEnabled => m_probeStateMonitor == null || m_probeStateMonitor.IsReady(Earside.Right);


        public double LeftRef
        {
            get => m_leftRef;
            set
            {
                // The text copy is refreshed only when SetProperty reports a change. Under a
                // culture such as en-US, 1234.56 becomes "1,234.6". double.TryParse in OnOK
                // accepts the group separator, so this text parses back.
                if (SetProperty(value, ref m_leftRef))
                {
                    LeftRefText = value.ToString("N1");
                }
            }
        }

        /// <summary>
        /// Edits to this text do not update LeftRef. OnOK reads the text fields, not the numeric
        /// properties, so the typed text is what gets saved.
        /// </summary>
        public string LeftRefText
        {
            get => m_leftRefText;
            set
            {
                SetProperty(value, ref m_leftRefText);
            }
        }

        public double LeftTube
        {
            get => m_leftTube;
            set
            {
                if (SetProperty(value, ref m_leftTube))
                {
                    LeftTubeText = value.ToString("N1");
                }
            }
        }

        public string LeftTubeText
        {
            get => m_leftTubeText;
            set
            {
                SetProperty(value, ref m_leftTubeText);
            }
        }

        public string LeftSerial
        {
            get => m_leftSerial;
            set => SetProperty(value, ref m_leftSerial);
        }

        public double RightRef
        {
            get => m_rightRef;
            set
            {
                if (SetProperty(value, ref m_rightRef))
                {
                    RightRefText= value.ToString("N1");
                }
            }
        }

        public string RightRefText
        {
            get => m_rightRefText;
            set
            {
                SetProperty(value, ref m_rightRefText);
            }
        }


        public double RightTube
        {
            get => m_rightTube;
            set
            {
                if (SetProperty(value, ref m_rightTube))
                {
                    RightTubeText = value.ToString("N1");
                }
            }
        }

        public string RightTubeText
        {
            get => m_rightTubeText;
            set
            {
                SetProperty(value, ref m_rightTubeText);
            }
        }

        public string RightSerial
        {
            get => m_rightSerial;
            set => SetProperty(value, ref m_rightSerial);
        }


        protected override void Activate()
        {
            base.Activate();
            // Values are loaded after base.Activate. The state-change subscription is added only
            // after all six properties are set.
            LeftRef = m_remCalibration.GetCalValue(Earside.Left, RemHitCalibrationType.Reference);
            LeftTube = m_remCalibration.GetCalValue(Earside.Left, RemHitCalibrationType.Tube);
            LeftSerial = m_remCalibration.GetSerial(Earside.Left, RemHitCalibrationType.Reference);
            RightRef = m_remCalibration.GetCalValue(Earside.Right, RemHitCalibrationType.Reference);
            RightTube = m_remCalibration.GetCalValue(Earside.Right, RemHitCalibrationType.Tube);
            RightSerial = m_remCalibration.GetSerial(Earside.Right, RemHitCalibrationType.Reference);

            if (m_probeStateMonitor != null)
            {
                m_probeStateMonitor.StateChanged += OnProbeMonitorStateChanged;
            }
        }

        /// <summary>
        /// Unsubscribing here pairs with the subscription in Activate, so events stop reaching this
        /// instance once it is deactivated.
        /// </summary>
        protected override void Deactivate()
        {
            if (m_probeStateMonitor != null)
            {
                m_probeStateMonitor.StateChanged -= OnProbeMonitorStateChanged;
            }
            base.Deactivate();
        }

        protected override bool OnOK()
        {
            try
            {
                // The save is refused only when both probes are not ready. If one side is ready,
                // the code goes on and writes only that side.
                if (m_probeStateMonitor != null && !m_probeStateMonitor.IsReady(Earside.Left) && !m_probeStateMonitor.IsReady(Earside.Right))
                {
                    SuiteProps.WarningMessageBox(Resources.HardwareDisconnected);
                    return false;
                }

                SuiteProps.StartWaitCursor();
                bool writeLeft = IsLeftEnabled;
                bool writeRight = IsRightEnabled;
                // This starts as the value -1. Intersect is applied once for each side that gets
                // written, and the result is passed to Save.
                Earside which = (Earside)(-1);

                // All four fields are parsed even for a disabled side, before anything is written.
                // Any unparsable text throws an ArgumentException, which the catch below shows as
                // a warning, and no values are stored.
                if (!double.TryParse(m_leftRefText, out double leftRef)) throw new ArgumentException();
                if (!double.TryParse(m_leftTubeText, out double leftTube)) throw new ArgumentException();
                if (!double.TryParse(m_rightRefText, out double rightRef)) throw new ArgumentException();
                if (!double.TryParse(m_rightTubeText, out double rightTube)) throw new ArgumentException();

                
                // One timestamp is shared by both sides and both calibration types, so the entries
                // written in one save carry identical times.
                DateTime time = DateTime.Now;
                if (writeLeft)
                {
                    m_remCalibration.SetCalValue(Earside.Left, RemHitCalibrationType.Reference, leftRef);
                    m_remCalibration.SetCalValue(Earside.Left, RemHitCalibrationType.Tube, leftTube);
                    m_remCalibration.SetSerial(Earside.Left, RemHitCalibrationType.Reference, m_leftSerial);
                    m_remCalibration.SetCalibrationTime(Earside.Left, RemHitCalibrationType.Reference, time);
                    m_remCalibration.SetCalibrationTime(Earside.Left, RemHitCalibrationType.Tube, time);
                    which = which.Intersect(Earside.Left);
                }
                if (writeRight)
                {
                    m_remCalibration.SetCalValue(Earside.Right, RemHitCalibrationType.Reference, rightRef);
                    m_remCalibration.SetCalValue(Earside.Right, RemHitCalibrationType.Tube, rightTube);
                    m_remCalibration.SetSerial(Earside.Right, RemHitCalibrationType.Reference, m_rightSerial);
                    m_remCalibration.SetCalibrationTime(Earside.Right, RemHitCalibrationType.Reference, time);
                    m_remCalibration.SetCalibrationTime(Earside.Right, RemHitCalibrationType.Tube, time);
                    which = which.Intersect(Earside.Right);
                }
                
                // Save returns a nullable bool. With null nothing further happens. With true the
                // code either shows verifying status or refreshes CalibrationTime. With false a
                // warning is shown.
                var saveToDevice = m_remCalibration.Save(which);
                if (saveToDevice != null)
                {
                    if (saveToDevice.Value)
                    {
                        // Wait for probes to complete initializing.
                        if (m_probeStateMonitor != null)
                        {
                            if (writeLeft)
                            {
                                // This non-empty text marks the side as pending. UpdateStatusText
                                // only touches sides that have such an entry.
                                SetStatusText(Earside.Left, Resources.Verifying + "...");
                            }
                            if (writeRight)
                            {
                                SetStatusText(Earside.Right, Resources.Verifying + "...");
                            }
                        }
                        else
                        {
                            // Without a monitor no verification status can follow, so the newest
                            // calibration time is refreshed right away.
                            OnPropertyChanged(nameof(CalibrationTime));
                        }
                    }
                    else
                    {
                        SuiteProps.WarningMessageBox("Cannot save calibration to device.");
                    }
                }
            }
            catch (Exception ex)
            {
                SuiteProps.WarningMessageBox(ex.Message);
            }

            return false;
        }

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            base.Close(buttonType);
        }
        /// <summary>
        /// Returns the latest time among all entries in Calibration.Values. If the collection is
        /// empty, FirstOrDefault yields null and the property is null.
        /// </summary>
        public DateTime? CalibrationTime => m_remCalibration.Calibration.Values
            .OrderByDescending(c => c.GetCalibrationTime())?.FirstOrDefault()?.GetCalibrationTime();
        private void SetStatusText(Earside earside, string text)
        {
            // Index() picks the array slot. Only the matching Left/Right status property is
            // notified.
            m_statusText[earside.Index()] = text;
            OnPropertyChanged((earside == Earside.Left) ? nameof(LeftStatusText) : nameof(RightStatusText));
        }
        public string LeftStatusText
        {
            get => m_statusText[0];
        }
        public string RightStatusText
        {
            get => m_statusText[1];
        }
        /// <summary>
        /// For each side with pending text, once the monitor reports IsCalibrated true, the text is
        /// replaced by "Verified: serial, reference, tube". The values are read back from
        /// m_remCalibration, for example "Verified: X1, 94.0, 12.5". Sides not yet calibrated keep
        /// their "Verifying..." text.
        /// </summary>
        private void UpdateStatusText()
        {
            if (m_probeStateMonitor == null)
            {
                return;
            }
            for (int i = 0; i < 2; i++)
            {
                Earside earside = i.ToEarside();
                if (string.IsNullOrEmpty(m_statusText[i]))
                {
                    continue;
                }
                else if (m_probeStateMonitor.IsCalibrated(earside) == true)
                {
                    SetStatusText(earside, $"{Resources.Verified}: {m_remCalibration.GetSerial(earside, RemHitCalibrationType.Reference)}, {m_remCalibration.GetCalValue(earside, RemHitCalibrationType.Reference):N1}, {m_remCalibration.GetCalValue(earside, RemHitCalibrationType.Tube):N1}");
                }
            }
            // CalibrationTime is re-notified on every status change while a monitor exists,
            // whether or not any side was verified.
            OnPropertyChanged(nameof(CalibrationTime));
        }

        /// <summary>
        /// The monitor may raise this off the UI thread. The call is then re-posted asynchronously
        /// to the application dispatcher and handled there. Only StatusChanged events update the
        /// status text.
        /// </summary>
        private void OnProbeMonitorStateChanged(IRemProbeStateMonitor.StateChange state, Earside earside,
            IRemProbeStateMonitor monitor)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(
                    (Action)(() => OnProbeMonitorStateChanged(state, earside, monitor)));
                return;
            }

            if (state == IRemProbeStateMonitor.StateChange.StatusChanged)
            {
                UpdateStatusText();
            }
        }

        protected override FrameworkElement GenerateView()
        {
            // The view receives this instance directly.
            return new Views.RemCommon.RemMicManualEnterDialogView(this);
        }
    }
}
