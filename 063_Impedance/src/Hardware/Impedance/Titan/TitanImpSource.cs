/*
 * Impedance source that reads tympanometry and reflex results from an instrument named Titan
 * through a WebApiClient and passes them to the suite through the base class. Start connects once,
 * then reconnects and transfers each time the device watcher reports an arrival. Transfer checks
 * the license and then runs ReadPatients. ReadPatients picks a patient, which is either the
 * fixed-GUID patient or the one with the newest session. When LoadOnlyLastRecord is set it narrows
 * that patient's sessions by the last transfer time, then feeds each test's bytes to ParseData.
 * m_apiClient and m_instrument are shared by all these steps and are valid only between a
 * successful Connect and the next Disconnect.
 */
using Common.Data;
using Common.Data.Impedance;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Hardware.Impedance.ImpCommon;
using Impedance.Titan;
using Impedance.Titan.InstrumentData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tools;
using Common.Interfaces.Setup;

namespace Hardware.Impedance.Titan
{
    class TitanImpSource : BaseImpSource, IImpSource
    {
        private bool m_isStarted = false;
        private const string m_name = "Titan";
        private const string LicenseKey = "Titan";
        private const string LicensePassword = "Titan";

        /// <summary>
        /// Cached by the Settings getter and stays null until ISettingsManager can be resolved.
        /// </summary>
        private TitanSettings m_settings;
        DeviceChangeWatcher m_deviceChangeWatcher;
        /// <summary>
        /// Created by Connect and cleared together with m_instrument by Disconnect; every API call
        /// passes m_instrument.Index.
        /// </summary>
        WebApiClient m_apiClient;
        Instrument m_instrument;

        /// <summary>
        /// Fixed GUID that marks the shared patient this plug-in creates and looks up on the
        /// instrument when UseSelviTixPatient is set.
        /// </summary>
        private static Guid SelviTixClientGuid = new Guid("{AC523448-4301-4E21-A410-9CA0C257067D}");

        public TitanImpSource()
        {
            DoesAutoTransfer = false; //Data is loaded and sent to the suite when connecting
        }

        public static string TympName { get { return m_name; } }
        public override string Name { get { return m_name; } }

        /// <summary>
        /// Typed view of Settings that ReadPatients uses to read its two flags.
        /// </summary>
        private TitanSettings TitanSettings => (TitanSettings)Settings;

        #region Settings

        public override ISettings Settings
        {
            get
            {
                // Resolved lazily; a failed resolve leaves the field null, so the next access
                // tries again.
                if (m_settings == null)
                {
                    m_settings = SuiteProps.Resolve<ISettingsManager>()?.GetSetting<TitanSettings>();
                }

                return m_settings;
            }
        }

        #endregion

        #region IImpSource

        public override async void Start()
        {
            if (m_isStarted)
                return;

            // Set before the first await, so a second Start call made while connecting returns at
            // once.
            m_isStarted = true;

            // The watcher is created only after this first connect finishes, so arrivals are
            // handled only from then on.
            await Connect();

            //Start watching device changes
            m_deviceChangeWatcher = new DeviceChangeWatcher();
            m_deviceChangeWatcher.DeviceChanged += OnDeviceChanged;
            m_deviceChangeWatcher.Start();
        }

        /// <summary>
        /// Only arrivals are acted on; a removal is ignored, and m_instrument stays set until the
        /// next Connect or Stop.
        /// </summary>
        private async void OnDeviceChanged(bool arrived)
        {
            if (arrived)
            {
                // Connect returns true only when an instrument named Titan was found and
                // connected; otherwise no transfer is attempted.
                if (await Connect())
                {
                    //if the instrument was connected then load data
                    Transfer();
                }
            }
        }

        /// <summary>
        /// Does nothing without a connected instrument, and checks the license on every call before
        /// any patient data is read.
        /// </summary>
        public override async void Transfer()
        {
            if (m_instrument == null)
                return;

            if (!CheckLicense())
            {
                SendError("License error");
                return;
            }

            await ReadPatients();
        }

        /// <summary>
        /// Always disconnects first so each attempt starts from a new client. Returns false when
        /// the instrument list is empty, when no instrument is named Titan, or when an exception
        /// occurs; in the last case the error is sent and the connection torn down.
        /// </summary>
        private async Task<bool> Connect()
        {
            try
            {
                //Disconnect from current instrument
                await Disconnect();

                //Find the first instrument
                m_apiClient = new WebApiClient();

                var instruments = await m_apiClient.GetInstrumentsAsync();

                if (instruments.Count > 0)
                {
                    //looking for Titan instrument
                    m_instrument = instruments.FirstOrDefault(i => i.Name == m_name);
                    if (m_instrument == null)
                        return false;

                    await m_apiClient.ConnectToInstrumentAsync(m_instrument.Index);
                }

                // With an empty list m_instrument is still null from Disconnect, so this returns
                // false.
                return (m_instrument != null);
            }
            catch (Exception ex)
            {
                SendError(ex.Message);
            }

            //Make sure we disconnect in case there was a failure
            await Disconnect();

            return false;
        }

        /// <summary>
        /// Disconnect errors are swallowed, and the finally block always clears m_instrument and
        /// disposes the client, so it can be called again with nothing connected.
        /// </summary>
        private async Task Disconnect()
        {
            try
            {
                if ((m_apiClient != null) && (m_instrument != null))
                {
                    await m_apiClient.DisconnectFromInstrumentAsync(m_instrument.Index);
                }
            }
            catch { }
            finally
            {
                m_instrument = null;
                m_apiClient?.Dispose();
                m_apiClient = null;
            }
        }

        /// <summary>
        /// Unhooks the watcher before stopping it so no arrival can start a new Connect, and then
        /// disconnects.
        /// </summary>
        public override async void Stop()
        {
            if (!m_isStarted)
                return;

            m_isStarted = false;

            if (m_deviceChangeWatcher != null)
            {
                m_deviceChangeWatcher.DeviceChanged -= OnDeviceChanged;
                m_deviceChangeWatcher.Stop();
                m_deviceChangeWatcher.Dispose();
                m_deviceChangeWatcher = null;
            }

            await Disconnect();
        }

        /// <summary>
        /// Makes one session request per patient and keeps the patient whose newest session has the
        /// latest CreateDate. Patients without sessions are skipped, and null is returned if no
        /// patient has any. On a tie the earlier patient is kept because the comparison is strict.
        /// Example: if A's newest session is at 09:00 and B's at 11:00, the result is B.
        /// </summary>
        private async Task<Patient> FindLatestSessionPatient(IEnumerable<Patient> patients)
        {
            Patient patient = null;
            DateTime latestTime = default(DateTime);

            foreach (var p in patients)
            {
                var sessions = await m_apiClient.GetInstrumentSessionsAsync(m_instrument.Index, p.Index);
                if (sessions != null && sessions.Any())
                {
                    var time = sessions.Max(s => s.CreateDate);
                    if (time > latestTime)
                    {
                        patient = p;
                        latestTime = time;
                    }
                }
            }

            return patient;
        }

        /// <summary>
        /// With a last transfer time, keeps only strictly newer sessions, which may be empty.
        /// Without one, keeps just the newest session; an empty list stays empty.
        /// </summary>
        private IEnumerable<Session> GetLastSessions(IEnumerable<Session> sessions, DateTime lastTransferTime)
        {
            //Load only sessions after last transfer, if there any. Reject the rest.
            if (lastTransferTime != default(DateTime) || !sessions.Any())
            {
                // Example: with sessions at 10:00, 11:00 and 12:00 and a last transfer at 11:00,
                // only 12:00 is kept; with a last transfer at 12:00, nothing is kept.
                sessions = sessions.Where(s => s.CreateDate > lastTransferTime);
            }
            else
            {
                //Choose the latest
                var session = sessions.Aggregate((s1, s2) => ((s1.CreateDate > s2.CreateDate) ? s1 : s2));
                // Aggregate keeps the later session of each pair, so 10:00, 11:00 and 12:00 reduce
                // to 12:00; on equal dates the session later in the list wins.
                if (session != null)
                {
                    sessions = new List<Session>() { session };
                }
                else
                {
                    sessions = null;
                }
            }

            return sessions;
        }

        private async Task ReadPatients()
        {
            try
            {
                //
                // Find the latest patient
                //
                var patients = await m_apiClient.GetInstrumentPatientsAsync(m_instrument.Index);
                // Stays null when no patient with sessions is found, which ends the read without
                // calling TransferEnded.
                IEnumerable<Session> sessions = null;

                Patient patient;
                // With UseSelviTixPatient set, the fixed-GUID patient is used and is first created
                // on the instrument if it is absent; otherwise the patient with the newest session
                // is used.
                if (TitanSettings.UseSelviTixPatient)
                {
                    //
                    // Look for "SelviTix" patient (GUID)
                    //
                    patient = patients?.FirstOrDefault(p => p.Guid == SelviTixClientGuid);

                    if (patient == null)
                    {
                        //SelviTix patient was not found. Add one
                        await CreatePatient();
                        //And look it up again
                        patients = await m_apiClient.GetInstrumentPatientsAsync(m_instrument.Index);
                        // The list is read again from the instrument so the new patient's Index is
                        // known.
                        patient = patients?.FirstOrDefault(p => p.Guid == SelviTixClientGuid);
                    }

                    sessions = await m_apiClient.GetInstrumentSessionsAsync(m_instrument.Index, patient.Index);
                }
                else
                {
                    //
                    // Use the latest patient with session data
                    //
                    patient = await FindLatestSessionPatient(patients);
                    if (patient != null)
                    {
                        sessions = await m_apiClient.GetInstrumentSessionsAsync(m_instrument.Index, patient.Index);
                    }
                }

                if (sessions == null)
                    return;

                //Get the last import time for this instrument (SelviTix Client)
                var lastTransferTime = GetLastTransferTime(false);

                // Without LoadOnlyLastRecord every session of the patient is parsed, whatever the
                // last transfer time.
                if (TitanSettings.LoadOnlyLastRecord)
                {
                    //
                    // Filter out all but newest session
                    // Get the last session for the given patient
                    //

                    var newSessions = GetLastSessions(sessions, lastTransferTime);
                    if (!newSessions.Any()) // if there are no new records and the patient has been transfered before load the last record
                    {
                        // The retry runs only for a patient that was transferred before. It
                        // filters again against the time GetLastTransferTime(true) returns. With
                        // no earlier transfer the empty result is kept.
                        if (lastTransferTime != default(DateTime))
                        {
                            //Make sure that there is table data and it should not be overwritten
                            lastTransferTime = GetLastTransferTime(true);
                            newSessions = GetLastSessions(sessions, lastTransferTime);
                        }
                    }

                    sessions = newSessions;
                }

                if (sessions == null)
                    return;

                //
                // Iterate through sessions for patient
                //
                var currentTransferTime = default(DateTime);
                // currentTransferTime ends as the newest CreateDate among the parsed sessions, or
                // as default when no session was parsed.
                foreach (var session in sessions)
                {
                    // Tests are fetched per session, and each test's raw bytes go to ParseData,
                    // which sends curves to the suite as it goes.
                    var tests = await m_apiClient.GetInstrumentSessionTestsAsync(m_instrument.Index, patient.Index, session.Index);
                    if (tests != null)
                    {
                        //
                        // Iterate through tests for the session
                        //
                        foreach (var t in tests)
                        {
                            ParseData(t.Data);
                        }
                    }

                    //Find latest time
                    if (session.CreateDate > currentTransferTime)
                        currentTransferTime = session.CreateDate;
                }

                // Passes both the newest parsed time and the time used for filtering to the base
                // class, then signals the end of the transfer; this also runs when the session
                // list was empty.
                SetLastTransferTime(currentTransferTime, lastTransferTime);
                TransferEnded();
            }
            catch (Exception ex)
            {
                // Any failure during the read is reported through SendError, and TransferEnded is
                // then not called.
                SendError(ex.Message);
            }
        }

        /// <summary>
        /// When a test holds both tymp and reflex data, only the tymp part is parsed. Errors are
        /// reported and only this test is skipped, so one bad test does not stop the rest.
        /// </summary>
        private void ParseData(byte[] binData)
        {
            try
            {
                TestData data = TestData.Deserialize(binData);
                if (data == null)
                    return;

                if (data.TympTest != null)
                {
                    ParseTymp(data.TympTest);
                }
                else if (data.ReflexTest != null)
                {
                    ParseReflex(data.ReflexTest);
                }
            }
            catch (Exception ex)
            {
                SendError(ex.Message);
            }
        }

        private void ParseTymp(TympTest testData)
        {
            var measured = testData?.Data?.RecordedData?.Measured;
            if (measured == null)
                return;

            //Transform data
            foreach (var m in measured)
            {
                //check if volume read fine before creating data item.
                if (m.IsValidVolume)
                {
                    // Measurements with an invalid volume, or with an ear side that maps to None,
                    // are skipped without an error.
                    var earSide = m.EarSide.ToEarside();
                    if (earSide == Earside.None)
                        continue;

                    // Readings at or above the limits 32.7 and 32700 are stored as null instead of
                    // a value.
                    TympCurveData item = new TympCurveData()
                    {
                        Volume = m.Volume,
                        Compliance = (m.Compliance < 32.7) ? (double?)m.Compliance : null,
                        EarPressure = (m.PeakPressure < 32700) ? (double?)m.PeakPressure : null,
                        Gradient = (m.PressureGradient < 32700) ? (double?)m.PressureGradient : null,
                        ProbeFrequency = m.ProbeFrequency
                    };

                    for (int i = 0; i < m.Measurement.Length; ++i)
                    {
                        // Y is stored relative to the measured volume, and Z is converted from
                        // degrees to radians. Example: Y 1.5 with Volume 1.0 gives 0.5, and Z 90
                        // gives π/2.
                        item.Add(new TympDataPoint(m.Measurement[i].X, m.Measurement[i].Y - m.Volume, (m.Measurement[i].Z * Math.PI / 180)));
                    }
                    // One curve is sent for each valid measurement as soon as it is built.
                    SendNewTympCurveReady(earSide, item);
                }
            }
        }

        /// <summary>
        /// Groups measurements per ear into lines keyed by stimulus frequency and output type. Each
        /// measurement adds one curve to its line, and lines are sent only after all measurements
        /// are grouped.
        /// </summary>
        private void ParseReflex(ReflexTest testData)
        {
            var measured = testData?.Data?.RecordedData?.Measured;
            if (measured == null)
                return;

            //Transform data
            var lines = new List<ReflexDataLine>[] { new List<ReflexDataLine>(), new List<ReflexDataLine>() };
            foreach (var m in measured)
            {
                var earSide = m.EarSide.ToEarside();
                if (earSide == Earside.None)
                    continue;

                var frequency = m.Stimulus.FixFrequency();
                var outputType = m.Output.ToOutputType();

                //Find or create line
                var line = lines[earSide.Index()].FirstOrDefault(n => (n.Frequency == frequency) && (n.OutputType == outputType));
                // A new line takes its probe frequency from the first measurement in its group;
                // later measurements in the group do not change it.
                if (line == null)
                {
                    line = new ReflexDataLine()
                    {
                        Frequency = frequency,
                        OutputType = outputType,
                        ProbeFrequency = m.ProbeToneFrequency.FixFrequency(),
                        SignalType = ImpSignalType.PureTone
                    };
                    lines[earSide.Index()].Add(line);
                }

                //Curve
                var curve = new ReflexCurveData()
                {
                    Level = (int)m.Level,
                    Status = m.ReflexDetected ? ReflexStatus.Found : ReflexStatus.NotFound,
                };

                // A missing measurement array still yields a curve, with no points and only level
                // and status.
                if (m.Measurement != null)
                {
                    for(int i = 0; i < m.Measurement.Length; ++i)
                    {
                        curve.Add(new ReflexDataPoint(m.Measurement[i].X, m.Measurement[i].Y));
                    }
                }

                line.Add(curve);
            }

            //Return reflex data
            for (int i = 0; i < 2; ++i)
            {
                // Lines are sent per ear, index 0 first, in the order they were created.
                foreach (var line in lines[i])
                {
                    SendNewReflexCurveReady(i.ToEarside(), line);
                }
            }
        }

        /// <summary>
        /// Adds the patient carrying SelviTixClientGuid, which ReadPatients then looks up again by
        /// that GUID; the birth date is set to the current day.
        /// </summary>
        private async Task CreatePatient()
        {
            var navigation = new Patient()
            {
                Guid = SelviTixClientGuid,
                PatientId = "SelviTix9000",
                BirthDate = DateTime.Today,
                FirstName = "SelviTix",
                LastName = "SelviTix"
            };

            await m_apiClient.AddInstrumentPatientAsync(m_instrument.Index, navigation);
        }

        /// <summary>
        /// The instrument serial number serves as the hardware id for the base license check; any
        /// exception gives false, which Transfer reports as a license error.
        /// </summary>
        private bool CheckLicense()
        {
            try
            {
                var hardwareId = m_instrument.SerialNumber.ToString();
                return CheckLicense(LicenseKey, hardwareId, LicensePassword);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True - source started
        /// </summary>
        public override bool IsStarted
        {
            get
            {
                return m_isStarted;
            }
        }

        #endregion
    }
}
