/*
 * Watches a fixed outbound folder under the user's application-data directory for XML exports,
 * parses the tympanometry and acoustic reflex measurements in them, and passes each curve on
 * through the base class's curve-ready calls. Start starts the file watcher and creates a
 * HelperProcess for a helper executable located by FindHelperApp, and Stop undoes both. Before any
 * measurement is read, a license check reads device serials from a device collection file kept in
 * the same folder. ProcessFile and LoadFile share m_lastReadTime, which lets a repeated automatic
 * read of an unchanged export be skipped while a manual load always reprocesses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Hardware.Impedance.EasyTymp
{
    public class EasyTympImpSource : BaseImpFileSource, IImpSource
    {
#region Private Members

        /// <summary>
        /// Makes repeated Start or Stop calls return at once; Start sets it back to false when the
        /// helper lookup throws.
        /// </summary>
        private bool m_isStarted;
        readonly private string m_path;
        private const string HelperName = @"EasyTympCommunicator.exe";
        private const string m_name = "EasyTymp";
        private const string DeviceCollectionFileName = "DeviceCollection.xml";
        /// <summary>
        /// Create date of the first measurement in the last processed file, or null when nothing
        /// has been read or a manual load cleared it.
        /// </summary>
        private DateTime? m_lastReadTime;
        private const string m_dataFilter = "Easy Tymp Files(*.xml)|*.xml";
        private HelperProcess m_helperProcess;

#endregion

        public EasyTympImpSource()
        {
            m_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DRATELIO\EasyTympCommunicator\Outbound");
            DataPath = m_path;
            DataFilter = m_dataFilter;
            DoesAutoTransfer = true;
        }

        public static string TympName { get { return m_name; } }

        public override string Id { get { return m_name; } }

        public override string Name { get { return m_name; } }

        protected override bool CanProcessFile(string path)
        {
            // The device collection file lies in the watched folder but holds serials for
            // licensing, not measurements.
            return !path.Contains(DeviceCollectionFileName);
        }

        protected override void ProcessFile(string path, bool manualLoad)
        {
            // Only a file named EasyTymp.xml, in any letter case, is parsed; other names are
            // dropped without an error.
            if (!Path.GetFileName(path).Equals("EasyTymp.xml", StringComparison.OrdinalIgnoreCase)) return;
            // Gives up silently if the file does not become readable within the 10000 limit.
            if (!WaitForFile(path, 10000)) return;
            if (!CheckLicense()) { SendError("License error"); return; }

            var data = XElement.Load(path);

            var isFirst = true;
            foreach (var fileData in data.Element("Measurements").Elements("Measurement"))
            {
                var eventDate = DateTime.Parse(fileData.Element("CreateDate").Value, CultureInfo.InvariantCulture);
                if (isFirst)
                {
                    // Duplicate detection compares only the first measurement's date, so an export
                    // whose first date equals the last one read is skipped as a whole.
                    if (eventDate == m_lastReadTime) return;
                    m_lastReadTime = eventDate;
                    isFirst = false;
                }

                // Enum.Parse is case-sensitive here and throws if the text names no Earside value.
                var side = (Earside)Enum.Parse(typeof(Earside), fileData.Element("EarSide").Value);
                foreach (var tympanometry in fileData.Elements("TympanometryList").Elements("Tympanometry"))
                {
                    var tympData = new TympCurveData
                    {
                        Volume = XmlConvert.ToDouble(tympanometry.Element("ChannelVolume").Value),
                        Compliance = XmlConvert.ToDouble(tympanometry.Element("Compliance").Value),
                        EarPressure = XmlConvert.ToDouble(tympanometry.Element("Pessure").Value),
                        ProbeFrequency = XmlConvert.ToInt32(tympanometry.Element("Frequency").Value),
                        Gradient = XmlConvert.ToDouble(tympanometry.Element("Gradient").Value),
                    };
                    var xValues = tympanometry.Element("XAxisData").Elements("double").Select(n => XmlConvert.ToDouble(n.Value)).ToList();
                    var yValues = tympanometry.Element("YAxisData").Elements("double").Select(n => XmlConvert.ToDouble(n.Value)).ToList();
                    // Points pair X and Y by index, so the X list sets the count; three X values
                    // give three points.
                    for (var i = 0; i < xValues.Count; i++) tympData.Add(new TympDataPoint(xValues[i], yValues[i]));
                    // Each tympanometry element is reported as its own curve, before any reflexes
                    // of the same measurement.
                    SendNewTympCurveReady(side, tympData, eventDate);
                }

                var dataLines = new List<ReflexDataLine>();
                foreach (var reflex in fileData.Elements("ReflexList").Elements("Reflex"))
                {
                    var frequency = XmlConvert.ToInt32(reflex.Element("Frequency").Value);
                    // Reflexes are grouped by frequency into one data line; mode comes from the
                    // first reflex seen for that frequency, probe frequency from the tympanometry.
                    var dataLine = dataLines.FirstOrDefault(n => n.Frequency == frequency);
                    // Probe frequency is the first tympanometry frequency of this measurement, or
                    // the reflex frequency when it has none; a missing Mode counts as ipsi.
                    if (dataLine == null)
                    {
                        dataLine = new ReflexDataLine
                        {
                            Frequency = frequency,
                            OutputType = ((reflex.Element("Mode")?.Value ?? "IPSI") == "CONTRA") ? ImpOutputType.Contra : ImpOutputType.Ipsi,
                            ProbeFrequency = fileData.Elements("TympanometryList").Elements("Tympanometry").Elements("Frequency").Select(n => XmlConvert.ToInt32(n.Value)).DefaultIfEmpty(frequency).First(),
                            SignalType = ImpSignalType.PureTone
                        };
                        dataLines.Add(dataLine);
                    }
                    // Status is Found only for the exact text "Pass"; any other or a missing value
                    // gives NotFound.
                    var reflexData = new ReflexCurveData
                    {
                        Level = XmlConvert.ToInt32(reflex.Element("Level").Value),
                        Status = (reflex.Element("Status")?.Value == "Pass") ? ReflexStatus.Found : ReflexStatus.NotFound,
                    };
                    // X advances by 17 per sample and Y is the raw value divided by 100, so the
                    // fourth sample of raw 250 becomes the point (51, 2.5).
                    var x = 0;
                    foreach (var y in reflex.Element("YAxisData").Elements("double").Select(n => XmlConvert.ToDouble(n.Value)/100.0))
                    {
                        if (y > reflexData.MaxImpedanceLevel) reflexData.MaxImpedanceLevel = y;
                        reflexData.Add(new ReflexDataPoint(x, y));
                        x += 17;
                    }
                    dataLine.Add(reflexData);
                }
                // Data lines are sent only after all reflexes of the measurement are grouped, in
                // order of first frequency seen.
                foreach (var dataLine in dataLines) SendNewReflexCurveReady(side, dataLine, eventDate);
            }
        }

        private string FindHelperApp()
        {
            // Looks first in the company data folder under this source's Id, then one level above
            // the install path, then in the install path itself.
            var name = Path.Combine(Configuration.CompanyDataPath, Id, HelperName);
            if (File.Exists(name)) return name;

            var path = Path.Combine(Configuration.InstallPath, "..", HelperName);
            if (File.Exists(path)) return path;
            path = Path.Combine(Configuration.InstallPath, HelperName);
            if (File.Exists(path)) return path;
            throw new FileNotFoundException(null, HelperName);
        }

        public override void Start()
        {
            if (m_isStarted) return;
            m_isStarted = true;
            // The watcher is started before the helper lookup, and the catch below does not stop
            // it.
            StartFileWatcher(m_path);
            try
            {
                m_helperProcess = new HelperProcess(FindHelperApp(), null, null, null);
            }
            catch (Exception ex)
            {
                m_isStarted = false;
                SendError(ex.Message);
            }
        }

        public override void Stop()
        {
            if (!m_isStarted) return;
            m_isStarted = false;
            StopFileWatcher();
            if (m_helperProcess != null) m_helperProcess.Stop();
        }

        /// <summary>
        /// Returns true for the first licensed serial; a missing file, missing elements or any
        /// exception give false.
        /// </summary>
        private bool CheckLicense()
        {
            try
            {
                var deviceCollectionPath = Path.Combine(m_path, DeviceCollectionFileName);
                if(!File.Exists(deviceCollectionPath)) return false;
                var data = XElement.Load(deviceCollectionPath);
                if (data == null) return false;
                foreach (var element in data.Element("DeviceSerials").Elements("long"))
                {
                    // Leading zeros are stripped and letters upper-cased, and a second try adds
                    // one zero back, so "00012ab" is checked as "12AB", then "012AB"; Serial keeps
                    // the stripped form.
                    var serial = element.Value.TrimStart('0').ToUpperInvariant();
                    if (!CheckLicense(m_name, serial, "easyTymp"))
                    {
                        if (!CheckLicense(m_name, "0" + serial, "easyTymp")) continue;
                    }
                    Serial = serial;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static bool MakeLicense(string keyDir, string deviceSerial)
        {
            return MakeLicense(keyDir, m_name, deviceSerial, "easyTymp");
        }

        public override bool IsStarted { get { return m_isStarted; } }

        public override void LoadFile(string path)
        {
            // Clearing the last read time makes the duplicate check pass, so a manual load always
            // reprocesses the file.
            m_lastReadTime = null;
            ProcessFile(path, true);
        }

        public override ISettings Settings { get { return null; } }
    }
}
