/*
 * Input-output curve whose Frequency has no field of its own but lives in the inherited conditions
 * object.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Common.Data.Hit.InputOutput
{
    public class InputOutputCurveData : HitProbeCurveData
    {
        public int Frequency
        {
            // A null conditions frequency reads as 0. Setting 0 while it is null still stores 0,
            // because null differs from 0. Replacing Conditions changes this value without a
            // Frequency notification.
            get { return m_conditions.Frequency ?? 0; }
            set
            {
                if (m_conditions.Frequency != value)
                {
                    m_conditions.Frequency = value;
                    OnPropertyChanged(nameof(Frequency));
                }
            }
        }
    }
}
