/*
 * A collection data set of audiometry curves, tagged with a test id, that reports the earliest
 * transducer calibration date across its curves.
 */
using System;
using System.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

using Common.Data.Common;

namespace Common.Data.Aud.Common
{
  public class BaseAudDataSet<CurveDataT> : CollectionDataSet<CurveDataT>
    where CurveDataT : class, IBaseAudiometryCurveData, IChildData, IData
  {
    /// <summary>
    /// The parameterless form uses the default TestId and no session or key.
    /// </summary>
    public BaseAudDataSet() : this(default, null, null)
    {
    }

    internal BaseAudDataSet(TestId testId, ISession session, object dbKey) : base(session, dbKey)
    {
      TestId = testId;
    }

    /// <summary>
    /// Curves without a transducer or a calibration date are skipped, and the oldest remaining date
    /// is returned, or null when none qualify. For example, curves calibrated on day 5 and day 2
    /// yield day 2.
    /// </summary>
    [JsonIgnore]
    public override DateTime? CalibrationDate => this.Where(n =>
        n is IBaseAudiometryCurveData curveData && curveData.TransducerData?.CalibrationDate != null)
      .OrderBy(n => ((IBaseAudiometryCurveData)n)?.TransducerData?.CalibrationDate)
      .FirstOrDefault()?.TransducerData?.CalibrationDate;
  }
}
