/*
 * Battery-current curve that adds nothing to HitProbeCurveData; its constructors only pass the
 * probe points through to the base.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Newtonsoft.Json;

namespace Common.Data.Hit.BatteryCurrent
{
    public class BatteryCurrentCurveData : HitProbeCurveData
    {
        public BatteryCurrentCurveData()
        {

        }

        public BatteryCurrentCurveData(ProbePoint[] points)
            : base(points)
        {
        }
    }
}
