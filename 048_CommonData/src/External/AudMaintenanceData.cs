/*
 * Persists audiometer maintenance test results as a JSON file under the configured data path, and
 * tracks whether a maintenance test was saved today. Load fills the current instance from the file
 * and reports success only when the stored version matches the current one. Save stamps the
 * version and the current time before writing. IsTestedToday is static, so it is shared by every
 * instance and reflects the most recent Load or Save made by any of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Data.External
{
    public class AudMaintenanceData
    {
        /// <summary>
        /// A file written with another version makes Load return false even when it parses.
        /// </summary>
        private const int CurrentVersion = 1;
        public int Version { get; set; }
        public DateTime TestTime { get; set; }
        [JsonIgnore] public bool IsFirstTime { get; private set; }
        [JsonIgnore] public static bool IsTestedToday { get; private set; }

        public DeviceDetails Audiometer { get; set; }
        public List<MaintenanceTestResult> TestStatus { get; set; }
        public List<TransducerDetails> Transducers { get; set; }

        private string FilePath
        {
            get
            {
                return Path.Combine(SuiteProps.Resolve<IConfiguration>().DataPath, "Calibration", "MaintenanceData",
                    @"AudMaintenanceData.json");
            }
        }

        public bool Load()
        {
            var filePath = FilePath;
            // Checked before reading, so a missing file marks a first run.
            IsFirstTime = !File.Exists(filePath);
            var result = JsonTools.Load(this, filePath, new TransducerIdConverter(), new StringEnumConverter());
            // Needs a successful load, the current version and a test time on today's date. For
            // example, a file saved late the previous evening gives false.
            IsTestedToday = result && Version == CurrentVersion && TestTime.Date == DateTime.Today;
            return result && Version == CurrentVersion;
        }

        public bool Save()
        {
            Version = CurrentVersion;
            // Local time, so the Date comparison in Load is against the local calendar day.
            TestTime = DateTime.Now;
            IsTestedToday = true;
            return JsonTools.Save(this, FilePath, new TransducerIdConverter(), new StringEnumConverter());
        }
    }

    public class DeviceDetails
    {
        public string Name { get; set; }
        public string Serial { get; set; }
    }

    public class MaintenanceTestResult
    {
        public bool Completed { get; set; }
        public (OutputType, ITransducer) TransducerMap { get; set; }
        public int Level { get; set; }
        public List<TestedPoint> Points { set; get; }
    }

    public class TestedPoint
    {
        public bool Distorted { get; set; }
        public Earside Earside { get; set; }
        public bool Failed { get; set; }
        public int Frequency { get; set; }
        public bool NoResponse { get; set; }
        public bool Passed { get; set; }
        public bool Skipped { get; set; }
    }
    public class TransducerDetails
    {
        public string OutputType { get; set; }
        public string TransducerId { get; set; }
        public string Serial { get; set; }
    }
}
