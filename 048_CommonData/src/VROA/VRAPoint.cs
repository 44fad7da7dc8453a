/*
 * Describes one VRA presentation: creation time, level, frequency, result and a no-sound-trial
 * flag.
 */
using System;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.VROA
{
    public class VRAPoint
    {
        private VRAResult m_result;

        public long CreatedTime { get; set; }
        public double Level { get; set; }
        public int Frequency { get; set; }

        public VRAResult Result
        {
            get { return m_result; }
            // NoResponseStopPlay is stored as Limit, so that value is never read back.
            set
            {
                if (value == VRAResult.NoResponseStopPlay)
                    m_result = VRAResult.Limit;
                else
                    m_result = value;
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsNst { get; set; }

        [Obsolete]
        [JsonProperty]
        private int? IsNoSoundTrial
        {
            // Runs only on deserialization: any non-null value, including 0, sets IsNst true, and
            // a null sets it false.
            set { IsNst = value.HasValue; }
        }

        public bool Equals(int frequency, double level)
        {
            // Levels are compared after rounding to one decimal, so 42.04 matches 42.0 but 42.06
            // rounds to 42.1 and does not.
            return Frequency == frequency && Math.Round(Level, 1) == Math.Round(level, 1);
        }

        public override string ToString()
        {
            return $"VRAPoint: {Frequency}Hz, {Level}dB, {Result}" + (IsNst ? ", IsNst" : string.Empty);
        }
    }
}
