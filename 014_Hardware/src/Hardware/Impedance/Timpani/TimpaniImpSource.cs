/*
 * Connects a portable middle-ear analyzer to the suite as an impedance source and turns its stored
 * tympanometry and acoustic reflex exams into curve events. Start creates a device model,
 * subscribes to its detect, remove, dock and undock events and activates it, and Stop undoes this.
 * When a device is detected it is connected, and while a data transfer manager exists the source
 * reports ready to transfer. It also transfers automatically if TransferOnConnect is set. Transfer
 * checks a license keyed on the device serial, parses each exam of the current session into curves
 * sent through the base class, and marks an exam transferred only when all of it parsed.
 */
namespace Hardware.Impedance.Timpani {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Data.Impedance.Reflex;
    using Common.Data.Impedance.Tympanometry;
    using Common.Interfaces.Core.Impedance;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Setup;
    using Common.SuiteTools;
    using Peldador.Gen2.PortableMEA;
    using Peldador.Gen2.PortableMEA.Exams;
    using Peldador.Gen2.PortableMEA.Interfaces;
    using PortableMEADetectorTestProject;
    using PortableMEADetectorTestProject.Models;

    public class TimpaniImpSource : BaseImpSource, IImpSource {
        /// <summary>
        /// Set before the device model is built, so a repeated Start returns early. It is cleared
        /// again if startup throws.
        /// </summary>
        private bool m_isStarted;
        /// <summary>
        /// Serves as Id, Name and TympName, as the error log source and as the product key for
        /// licensing.
        /// </summary>
        private const string m_name = "Timpani";
        private IDeviceModel m_deviceModel;
        private TimpaniSettings m_settings;

        public static string TympName {
            get {
                return m_name;
            }
        }

        public override string Id {
            get {
                return m_name;
            }
        }

        public override string Name {
            get {
                return m_name;
            }
        }

        public override void Start() {
            if (m_isStarted) {
                return;
            }
            m_isStarted = true;

            // Settings are loaded once and kept across Stop and Start.
            if (this.m_settings == null) {
                this.m_settings = SuiteProps.GetSetting<TimpaniSettings>();
            }
            try {
                m_deviceModel = new DeviceModel();

                m_deviceModel.DeviceDetected += OnDeviceDetected;
                m_deviceModel.DeviceRemoved += OnDeviceRemoved;
                m_deviceModel.DeviceDocked += OnDeviceDocked;
                m_deviceModel.DeviceUndocked += OnDeviceUndocked;

                // Handlers are attached before Activate, so any event raised during activation
                // already reaches them.
                m_deviceModel.Activate();
            } catch(Exception e) {
                ErrorLogger.Log(m_name, e);
                if (m_deviceModel != null) {
                    m_deviceModel.DeviceDetected -= OnDeviceDetected;
                    m_deviceModel.DeviceRemoved -= OnDeviceRemoved;
                    m_deviceModel.DeviceDocked -= OnDeviceDocked;
                    m_deviceModel.DeviceUndocked -= OnDeviceUndocked;
                    m_deviceModel = null;
                }
                m_isStarted = false;
                SendError(e.Message);
            }
        }

        public override void Stop() {
            if (!m_isStarted) {
                return;
            }
            m_isStarted = false;
            if (m_deviceModel != null) {
                m_deviceModel.DeviceDetected -= OnDeviceDetected;
                m_deviceModel.DeviceRemoved -= OnDeviceRemoved;
                m_deviceModel.DeviceDocked -= OnDeviceDocked;
                m_deviceModel.DeviceUndocked -= OnDeviceUndocked;

                // Handlers were removed first, so disconnecting and deactivating raise no
                // callbacks into this source.
                m_deviceModel.DisconnectDevice();
                m_deviceModel.Deactivate();
                m_deviceModel = null;
            }
        }

        public override bool IsStarted {
            get {
                return m_isStarted;
            }
        }

        public override bool SupportReadyToTransferEvent {
            get {
                return true;
            }
        }

        public override void Transfer() {
            Transfer(false);
        }

        /// <summary>
        /// autoTransfer true is the connect-time path: license errors stay silent and exams already
        /// marked are skipped. A manual transfer sends every exam of the session again. All
        /// exceptions are swallowed, so a failure partway leaves earlier exams marked and later
        /// ones pending.
        /// </summary>
        public void Transfer(bool autoTransfer) {
            try {
                IDataTransfer dataTransfer = m_deviceModel?.DataTransferManager;
                // Nothing happens while the model has no transfer manager, including before Start.
                if (dataTransfer == null) {
                    return;
                }
                if (!CheckLicense()) {
                    if (!autoTransfer) {
                        SendError("License error");
                    }
                    return;
                }
                // Exams come from the device's current session, whose id is used as the patient id
                // for every later call.
                int patientId = dataTransfer.GetCurrentSessionId();
                var transferExams = dataTransfer.GetExamInfoForPatient(patientId);
                foreach (var e in transferExams) {
                    if (e.Transferred && autoTransfer) {
                        // Exam transferred
                        continue;
                    }
                    // Exams of any other type are ignored and never marked.
                    if (e.Type == ExamType.Tympanometry) {
                        var exam = dataTransfer?.TransferTympanometryExam(patientId, e.Id);
                        if (exam?.Traces != null) {
                            bool parsed = true;
                            foreach (var tymp in exam.Traces) {
                                parsed &= ParseTymp(tymp, exam.ExamDate);
                            }
                            // An exam is marked only after all its traces were parsed, so an exam
                            // with no traces or a failed trace stays pending.
                            if (parsed) {
                                dataTransfer.MarkExamAsTransferred(patientId, e.Id);
                            }
                        }
                    }
                    else if (e.Type == ExamType.Reflex) {
                        var exam = dataTransfer?.TransferAcousticReflexExam(patientId, e.Id);
                        // Reflex exams are marked only when ParseReflexes succeeds for all their
                        // traces together.
                        if (exam?.Traces != null && ParseReflexes(exam)) {
                            dataTransfer.MarkExamAsTransferred(patientId, e.Id);
                        }
                    }
                }
            } catch(Exception) {
            }
        }

        /// <summary>
        /// Logs and returns false on any exception. Device values are divided by 1000, and
        /// compliance and each point are taken relative to ear canal volume: with ECV 1200 and
        /// admittance peak 1700, volume is 1.2 and compliance 0.5.
        /// </summary>
        private bool ParseTymp(TympanometryTrace tymp, DateTime? testTime) {
            try {
                TympanometryParameters t = tymp.Parameters;
                Earside side = (t.Side == Side.Right) ? Earside.Right : Earside.Left;
                // Volume stays null when ECV is missing or invalid, which also leaves Compliance
                // null.
                double? volume = (t.ECV != null && t.ECV.IsValid) ? (t.ECV.Value / 1000.0) : (double?)null;

                TympCurveData tcdata = new TympCurveData {
                    ProbeFrequency = t.ProbeFrequency,
                    Volume = volume,
                    Compliance = (volume != null && t.AdmittancePeak != null && t.AdmittancePeak.IsValid) ? (t.AdmittancePeak.Value / 1000.0) - volume : null,
                    EarPressure = (t.PressurePeak != null && t.PressurePeak.IsValid) ? t.PressurePeak?.Value : null,
                    Gradient = (t.TympanometryWidth != null && t.TympanometryWidth.IsValid) ? t.TympanometryWidth?.Value : null
                };

                if (tymp.Points != null) {
                    foreach (var p in tymp.Points) {
                        // Without a valid ECV the subtraction yields null, and GetValueOrDefault
                        // stores 0 as each point's admittance.
                        tcdata.Add(new TympDataPoint(p.Pressure, ((p.AdmittanceModule / 1000.0) - volume).GetValueOrDefault()));
                    }
                }
                SendNewTympCurveReady(side, tcdata, testTime);
            } catch(Exception ex) {
                ErrorLogger.Log(m_name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Groups traces by ear and stimulus frequency into ReflexDataLines holding one curve per
        /// trace, then sends every line. An exception while grouping logs, sends nothing and
        /// returns false.
        /// </summary>
        private bool ParseReflexes(Reflex reflexes) {
            try {
                // Two slots indexed by side.Index(), each null until that ear has a trace.
                List<ReflexDataLine>[] allLines = new List<ReflexDataLine>[2];
                foreach (var r in reflexes.Traces) {
                    ReflexParameters t = r.Parameters;
                    Earside side = (t.Side == Side.Right) ? Earside.Right : Earside.Left;
                    int frequency = t.StimulusFrequency;

                    // Within an ear, lines are keyed by stimulus frequency. The first trace at a
                    // frequency sets the probe frequency, and the line is always labeled
                    // ipsilateral broadband.
                    var dataLine = allLines[side.Index()]?.FirstOrDefault(n => n.Frequency == frequency);
                    if (dataLine == null) {
                        // Reflex line (frequency) does not exist, create it
                        dataLine = new ReflexDataLine {
                            Frequency = frequency,
                            OutputType = ImpOutputType.Ipsi,
                            ProbeFrequency = t.ProbeFrequency,
                            SignalType = ImpSignalType.Broadband
                        };
                        if (allLines[side.Index()] == null) {
                            allLines[side.Index()] = new List<ReflexDataLine>();
                        }
                        allLines[side.Index()].Add(dataLine);
                    }

                    // Create the reflex curve
                    var rcdata = new ReflexCurveData {
                        Level = t.StimulusIntensity,
                        Status = t.ReflexFound ? ReflexStatus.Found : ReflexStatus.NotFound
                    };

                    if (r.Points != null && r.Points.Any()) {
                        // Times start at minus the delay and step by SamplingStep, and admittance
                        // is relative to the first sample, so the first point is 0. For example,
                        // delay 20 and step 10 give times -20, -10, 0.
                        int time = 0;
                        double base_imp = r.Points[0].AdmittanceModule;
                        foreach (var p in r.Points) {
                            double imp = (p.AdmittanceModule - base_imp) / 1000.0;   // Converting from specific admittance (ml/m3) to acoustic admittance ml
                            rcdata.Add(new ReflexDataPoint(time - t.Delay, imp));
                            // MaxImpedanceLevel keeps the largest rise above the first sample.
                            if (imp > rcdata.MaxImpedanceLevel) {
                                rcdata.MaxImpedanceLevel = imp;
                            }
                            time += t.SamplingStep;
                        }
                    }
                    dataLine.Add(rcdata);
                }

                // Lines are sent only after every trace was grouped, each mapped back to its ear
                // and stamped with the exam date.
                for (int i = 0; i < 2; i++) {
                    if (allLines[i] != null) {
                        foreach (ReflexDataLine rdata in allLines[i]) {
                            SendNewReflexCurveReady(i.ToEarside(), rdata, reflexes.ExamDate);
                        }
                    }
                }
            } catch(Exception ex) {
                ErrorLogger.Log(m_name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Readiness is reported before any automatic transfer. m_settings is loaded in Start
        /// before the model exists, so it is set here.
        /// </summary>
        private void OnConnected() {
            InvokeReadyToTransfer(true);
            if (m_settings.TransferOnConnect) {
                Transfer(true);
            }
        }

        /// <summary>
        /// Connecting may throw, and errors are only logged, so a failed connect sends no ready
        /// notice.
        /// </summary>
        private void OnDeviceDetected(object sender, EventArgs e) {
            try {
                m_deviceModel.ConnectDevice();

                if (m_deviceModel.DataTransferManager != null) {
                    OnConnected();
                }
            } catch(Exception ex) {
                ErrorLogger.Log(m_name, ex);
            }
        }

        private void OnDeviceDocked(object sender, EventArgs e) {
            if (m_deviceModel.DataTransferManager != null) {
                OnConnected();
            }
        }

        /// <summary>
        /// Readiness follows whether a transfer manager remains after undocking.
        /// </summary>
        private void OnDeviceUndocked(object sender, EventArgs e) {
            InvokeReadyToTransfer(m_deviceModel.DataTransferManager != null);
        }

        /// <summary>
        /// Readiness follows whether a transfer manager remains after removal.
        /// </summary>
        private void OnDeviceRemoved(object sender, EventArgs e) {
            InvokeReadyToTransfer(m_deviceModel.DataTransferManager != null);
        }

        /// <summary>
        /// A missing serial fails the check, and uppercasing makes the match ignore case.
        /// </summary>
        private bool CheckLicense() {
            string serial = m_deviceModel.DeviceInfoManager?.SerialNumber;
            if (string.IsNullOrEmpty(serial)) {
                return false;
            }
            return CheckLicense(m_name, serial.ToUpperInvariant());
        }

        /// <summary>
        /// Uses the same uppercasing as CheckLicense, so a license made here matches the device
        /// serial in any case.
        /// </summary>
        public static bool MakeLicense(string keyDir, string serial) {
            if (string.IsNullOrEmpty(serial)) {
                return false;
            }
            return MakeLicense(keyDir, m_name, serial.ToUpperInvariant());
        }

        public override ISettings Settings {
            get {
                return m_settings;
            }
        }
    }
}
