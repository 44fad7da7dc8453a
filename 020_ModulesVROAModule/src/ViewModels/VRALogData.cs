/*
 * Holds logged measurement data that Newtonsoft.Json reads and writes: each VRAPoint is one
 * frequency and level pair with a result and a flag, and VRALogData groups a list of points under
 * an ear side and transducer type.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Modules.VROAModule.ViewModels
{
    public class VRAPoint
    {
        // 이전 스펙의 잔존 데이터 핸들링 및 enum 변경 호환을 위해 캡슐화 처리 
        private VRAResult result;

        public long CreatedTime { get; set; }
        public double Level { get; set; }
        public int Frequency { get; set; }

        public VRAResult Result
        {
            get => result;
            set
            {
                // Present is stored as Absent, so assigning Present and reading Result back gives
                // Absent.
                if (value == VRAResult.Present)
                {
                    result = VRAResult.Absent;
                }
                else
                {
                    result = value;
                }
            }
        }

        /// <summary>
        /// With DefaultValueHandling.Ignore, an IsNst of false is left out of the written JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsNst { get; set; }

        /// <summary>
        /// 잔존 데이터 핸들링 - 현재 값을 사용하고 있지 않음
        /// </summary>
        [System.Obsolete]
        [JsonProperty]
        private int? IsNoSoundTrial { set => IsNst = value != null; }

        public bool Equals(int frequency, double level)
        {
            // Frequency must match exactly, while levels are compared after rounding to one
            // decimal, so 20.04 and 19.96 both become 20.0 and match.
            return Frequency == frequency && System.Math.Round(Level, 1) == System.Math.Round(level, 1);
        }

        public override string ToString()
        {
            return $"VRAPoint: {Frequency}Hz, {Level}dB, {Result}" + (IsNst ? ", IsNst" : string.Empty);
        }
    }

    public class VRALogData
    {
        public VRALogData()
        {
        }

        public VRALogData(Earside earside, TransducerType transducerType)
        {
            Earside = earside;
            TransducerType = transducerType;
        }

        public Earside Earside { get; set; }
        public TransducerType TransducerType { get; set; }
        /// <summary>
        /// Neither constructor creates this list, so Points is null until it is assigned.
        /// </summary>
        public IList<VRAPoint> Points { get; set; }
    }
}
