/*
 * Hit curve contract adding its test conditions and a creation time.
 */
using System;
using Common.Interfaces.Data;

namespace Common.Data.Hit.Common
{
    public interface IHitCurveData : ICurveData
    {
        HitDataConditions Conditions { get; set; }

        DateTime CreateTime { get; set; }
    }
}
