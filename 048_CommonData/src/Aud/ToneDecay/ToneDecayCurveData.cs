/*
 * Collection of tone decay points that inserts points in frequency order, can list one point per
 * frequency, and deep-copies itself by re-adding cloned points on the same Dispatcher.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using System.Windows.Threading;

namespace Common.Data.Aud.ToneDecay
{
    [JsonObject]
    public class ToneDecayCurveData : BaseAudiometryCurveData<ToneDecayDataPoint>
    {
        public ToneDecayCurveData() { }
        internal ToneDecayCurveData(Dispatcher dispatcher) : base(dispatcher) { }


        /// <summary>
        /// Keeps the first point seen for each frequency in collection order, so [1000 masked, 1000
        /// unmasked, 2000] yields [1000 masked, 2000].
        /// </summary>
        public IEnumerable<ToneDecayDataPoint> GetUniquePoints()
        {
            var result = new List<ToneDecayDataPoint>();
            foreach (var audiometryDataPoint in this)
            {
                if (!result.Any(n => n.Frequency == audiometryDataPoint.Frequency))
                    result.Add(audiometryDataPoint);
            }
            return result;
        }

        public void Add(ToneDecayDataPoint dataPoint)
        {
            // Finds the first point of higher frequency, or of equal frequency and unmasked, and
            // inserts before it, appending when none matches; adding at 1000 to [1000 masked, 1000
            // unmasked, 2000] lands at index 1.
            var f = this.FirstOrDefault(n => n.Frequency > dataPoint.Frequency
                                                || (n.Frequency == dataPoint.Frequency && !n.IsMasked));
            if (f == null)
            {
                base.Add(dataPoint);
                return;
            }

            var index = IndexOf(f);
            Insert(index, dataPoint);
        }

        public override object Clone()
        {
            var clone = new ToneDecayCurveData(Dispatcher);
            SetClone(clone);

            // Iterates a snapshot list, and each copy goes through the ordering Add above.
            var pts = this.ToList();
            foreach (var p in pts)
            {
                clone.Add((ToneDecayDataPoint)p.Clone());
            }

            return clone;
        }
    }
}
