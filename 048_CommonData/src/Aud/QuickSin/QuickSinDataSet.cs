/*
 * A collection of QuickSIN points for the QuickSin test, reporting the earliest calibration date
 * among the points that carry one.
 */
using System;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Aud.QuickSin
{
  public class QuickSinDataSet : CollectionDataSet<QuickSinDataPoint>
  {
    public QuickSinDataSet() : this(null, null)
    {
    }

    internal QuickSinDataSet(ISession session, object dbId) : base(TestId.QuickSin, session, dbId)
    {
    }

    [JsonIgnore]
    public override DateTime? CalibrationDate => this.Where(n => n?.TransducerData?.CalibrationDate != null)
      .OrderBy(n => n?.TransducerData?.CalibrationDate)
      .FirstOrDefault()?.TransducerData?.CalibrationDate;
  }
}
