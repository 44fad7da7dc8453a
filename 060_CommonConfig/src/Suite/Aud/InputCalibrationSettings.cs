/*
 * Keys each gain by text built from the signal, the ear side and, for media signals, the playlist.
 * The whole object is persisted as JSON through its private properties. Reads never write;
 * SetInputGain saves immediately after any real change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.Suite.Aud
{
    /// <summary>
    /// Holds input calibration gains per signal, ear side and optional playlist, read from
    /// Calibration\AudiometryInput.json under the configured data path. A changed gain is written
    /// back as soon as it is set; the finalizer writes any change that is still pending.
    /// </summary>
    public class InputCalibrationSettings
    {
        /// <summary>
        /// Serialized along with the gains, so the file records its format version.
        /// </summary>
        [JsonProperty]
        private int Version { get; set; } = 1;

        private const String CalibrationFile = @"Calibration\AudiometryInput.json";

        private bool m_changed = false;
        private readonly String m_dataPath;

        /// <summary>
        /// Keys compare ignoring case.
        /// </summary>
        private readonly IDictionary<String, double> m_inputGains = new Dictionary<String, double>(StringComparer.InvariantCultureIgnoreCase);

        public InputCalibrationSettings()
        {
            m_dataPath = SuiteProps.Configuration.DataPath;
            // Must run after m_dataPath is set, since the file path is built from it.
            JsonTools.Load(this, Path.Combine(m_dataPath, CalibrationFile));
        }

        [JsonProperty]
        private IDictionary<String, double> InputGains
        {
            get
            {
                return m_inputGains;
            }
        }

        private String MakeKey(SignalType signalType, Earside earside, String playlist = null)
        {
            // For any signal that IsMono accepts, the side is stored as Both, so every requested
            // side maps to one key.
            if (signalType.IsMono())
            {
                earside = Earside.Both;
            }

            String res = SuiteProps.ResourceEnumString(signalType, false) + "," + SuiteProps.ResourceEnumString(earside, false);
            // The playlist counts only for signals that IsMedia accepts; for other signals it is
            // dropped, so all playlists share one gain. A key has two or three comma-separated
            // parts.
            if (signalType.IsMedia() && playlist != null)
            {
                res += "," + playlist;
            }
            return res;
        }


        /// <summary>
        /// Writes any change still pending when the object is finalized.
        /// </summary>
        ~InputCalibrationSettings()
        {
            this.Save();
        }

        public double? TryGetInputGain(SignalType signalType, Earside inputEarside = Earside.None, String playlist = null)
        {
            double gain;
            if (!this.m_inputGains.TryGetValue(this.MakeKey(signalType, inputEarside, playlist), out gain))
                return null;
            return gain;
        }
        public double GetInputGain(SignalType signalType, Earside inputEarside = Earside.None, string playlist = null)
        {
            // A missing gain reads as 0, the same as a stored 0; TryGetInputGain tells the two
            // apart.
            return this.TryGetInputGain(signalType, inputEarside, playlist) ?? 0;
        }
        public void SetInputGain(SignalType signalType, Earside inputSide, double gain)
        {
            this.SetInputGain(signalType, inputSide, null, gain);
        }

        public void SetInputGain(SignalType signalType, Earside inputSide, String playlist, double gain)
        {
            string key = this.MakeKey(signalType, inputSide, playlist);
            if (m_inputGains.ContainsKey(key))
            {
                // Setting the same value again returns early, so the file is not written.
                if (m_inputGains[key] == gain)
                    return;
                m_inputGains[key] = gain;
            }
            else
            {
                m_inputGains.Add(key, gain);
            }
            this.m_changed = true;
            // Each change is written at once, so m_changed is normally false again by the time the
            // finalizer runs.
            this.Save();
        }


        private void Save()
        {
            if (this.m_changed)
            {
                JsonTools.Save(this, Path.Combine(m_dataPath, CalibrationFile));
                // The flag is cleared only after JsonTools.Save returns, so a save that throws
                // leaves the change pending for the next Save.
                this.m_changed = false;
            }
        }
    }
}
