/*
 * A collection of occlusion curves tagged with a TestId, REOE by default. Its calibration date is
 * the earliest calibration time found among its curves.
 */
using System;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.OcclusionEffect
{
  /// <summary>
  /// CalibrationDate skips null curves and curves with no calibration time, and it is null when
  /// none remain.
  /// </summary>
  public class OcclusionDataSet : CollectionDataSet<OcclusionCurveData>
  {
    /// <summary>
    /// Use for serialization
    /// </summary>
    public OcclusionDataSet() : this(null)
    {
    }

    internal OcclusionDataSet(ISession session, object dbId = null, TestId testId = TestId.REOE) : base(session, dbId)
    {
      TestId = testId;
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override DateTime? CalibrationDate =>
      this.Where(curve => curve?.CalConditions?.CalibrationTime != null)
        .OrderBy(c => c.CalConditions.CalibrationTime)
        .FirstOrDefault()?.CalConditions.CalibrationTime;
  }
}
