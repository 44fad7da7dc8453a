/*
 * Plain description of the hearing aid under test: a name, an optional serial, an optional battery
 * voltage and a battery type, with no change notification. Clone hands the whole object to
 * CloneHelper.
 */
using System;
using Common.Interfaces.Core.Hit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Hit.Common
{
    public class HearingAidInfo : ICloneable
    {
        #region [CON- / DESTRUCTION]

        public HearingAidInfo()
        { 
        }

        /// <summary>
        /// Serial defaults to null when omitted.
        /// </summary>
        public HearingAidInfo(string name, string serial=null)
        {
            Name = name;
            Serial = serial;
        }

        #endregion

        #region [PROPERTIES]

        public string Serial { get; set; }

        public string Name { get; set; }

        public double? Voltage { get; set; }

        public BatteryPillType? BatteryPill { get; set; }

        #endregion

        #region [Clone]

        public object Clone()
        {
            return CloneHelper.CloneObject(this);
        }

        #endregion
    }
}
