/*
 * Curve of AblbDataPoint values, with a helper that drops repeated frequencies and a Clone that
 * deep-copies each point onto the same Dispatcher.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Common.Data.Aud.Common;
using Newtonsoft.Json;

namespace Common.Data.Aud.Ablb;

[JsonObject]
public class AblbCurveData : BaseAudiometryCurveData<AblbDataPoint>
{
    public AblbCurveData() { }

    internal AblbCurveData(Dispatcher dispatcher)
        : base(dispatcher) { }

    public IEnumerable<AblbDataPoint> GetUniquePoints()
    {
        var points = new List<AblbDataPoint>();

        using var enu = this.GetEnumerator();
        while (enu.MoveNext())
        {
            var audiometryDataPoint = enu.Current;

            // Keeps the first point seen for each frequency, in curve order; frequencies 500,
            // 1000, 500 give the first 500 point and the 1000 point.
            if (!points.Any(n => n.Frequency == audiometryDataPoint.Frequency))
            {
                points.Add(audiometryDataPoint);
            }
        }

        return points;
    }

    public override object Clone()
    {
        var target = new AblbCurveData(this.Dispatcher);
        SetClone(target);

        var points = this.ToList();

        foreach (var item in points)
        {
            target.Add((AblbDataPoint)item.Clone());
        }

        return target;
    }
}
