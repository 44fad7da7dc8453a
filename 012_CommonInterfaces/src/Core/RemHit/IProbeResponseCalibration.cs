/*
 * A cloneable probe response calibration: when it was taken, for which ear side, and its gain
 * points.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using System;

namespace Common.Interfaces.Core.RemHit
{
    public interface IProbeResponseCalibration : ICloneable
    {
        DateTime Time { get; set; }
        Earside Earside { get; set; }
        GainPoint[] Points { get; set; }
    }
}
