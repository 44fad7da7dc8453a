/*
 * Calibration details for a hearing-instrument test: the serials of the device, the reference and
 * the coupler, plus the calibration time. The JsonObject setting leaves null properties out of
 * serialized JSON, and Clone delegates to CloneHelper.
 */
using System;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Hit.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class HitCalibrationConditions : ICloneable
    {
        public string DeviceSerial { get; set; }
        
        public string ReferenceSerial { get; set; }
        public string CouplerSerial { get; set; }

        public DateTime? CalibrationTime { get; set; }

        #region [IClonable]

        public virtual object Clone()
        {
            return CloneHelper.CloneObject(this);
        }

        #endregion
    }
}
