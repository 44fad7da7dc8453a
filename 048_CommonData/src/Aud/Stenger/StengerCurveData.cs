/*
 * Collection of Stenger points that folds them into one yes/no result and deep-copies itself on
 * the same Dispatcher.
 */
using System.Linq;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace Common.Data.Aud.Stenger
{
    [JsonObject]
    public class StengerCurveData: BaseAudiometryCurveData<StengerDataPoint>
    {
        public StengerCurveData() { }
        internal StengerCurveData(Dispatcher dispatcher) : base(dispatcher) { }

        /// <summary>
        /// Returns null for an empty curve, true when at least one point is positive, and false
        /// otherwise; null points are skipped.
        /// </summary>
        public bool? GetResult()
        {
            if (!this.Any()) return null;
            return this.FirstOrDefault(p => p?.IsPositive == true) != null;
        }

        public override object Clone()
        {
            var clone = new StengerCurveData(Dispatcher);
            SetClone(clone);

            // Point copies are added here only when SetClone left the clone's count different from
            // this curve's.
            if (clone.Count != Count)
            {
                foreach (var audiometryDataPoint in this)
                {
                    clone.Add((StengerDataPoint)audiometryDataPoint.Clone());
                }
            }

            return clone;
        }

    }
}
