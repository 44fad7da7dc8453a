using System;
using System.IO;
using System.Linq;
using Common.Interfaces.Core.RemHit;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The speaker calibrations of a REM device, kept in a file on the PC: read when made, written
    /// on <see cref="Save"/>. Without a file (no path) they are kept only while the program runs.
    /// </summary>
    public class SpeakerCalibrationManager : ISpeakerCalibrationManager
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly string m_path;

        /// <summary>The PC file of the REM speaker calibrations, beside the PC copy of the REM microphone calibration (DataPath/Calibration/Rem).</summary>
        public static string DefaultPath
        {
            get
            {
                string dataPath = Common.SuiteTools.SuiteProps.Configuration?.DataPath;
                return dataPath == null ? null : Path.Combine(dataPath, "Calibration", "Rem", "RemSpeaker.remcal");
            }
        }

        public SpeakerCalibrationManager(string path)
        {
            m_path = path;
            if (m_path == null || !File.Exists(m_path)) return;
            foreach (var calibration in JsonConvert.DeserializeObject<SpeakerCalibration[]>(File.ReadAllText(m_path), s_settings) ?? new SpeakerCalibration[0])
                SpeakerCalibrations.Add(calibration);
        }

        public IObservableCollection<ISpeakerCalibration> SpeakerCalibrations { get; } = new ObservableCollection<ISpeakerCalibration>();

        public ISpeakerCalibration GetSpeakerCalibration(Guid guid) => SpeakerCalibrations.FirstOrDefault(c => c.Guid == guid);

        public void Save()
        {
            if (m_path == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, JsonConvert.SerializeObject(SpeakerCalibrations.ToArray(), Formatting.Indented, s_settings));
        }
    }
}
