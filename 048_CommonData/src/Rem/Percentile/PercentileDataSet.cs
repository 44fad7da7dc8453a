using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.Percentile
{
  /// <summary>
  /// Basic percentile data model. Has a list of percentiles, and LTAS and Percentile curves
  /// for input and output signals.
  /// </summary>
  public class PercentileDataSet : BaseRemDataSet<PercentileCurveData>
  {
    /// <summary>
    /// Use for serialization
    /// </summary>
    public PercentileDataSet() : this(null, null)
    {
    }

    /// <summary>
    /// Constructor for internal use, takes an optional <see cref="ISession"/>
    /// param.
    /// </summary>
    /// <param name="session"></param>
    /// <param name="dbId"></param>
    /// <param name="testId"></param>
    internal PercentileDataSet(ISession session, object dbId, TestId testId = TestId.Percentiles) : base(session, dbId)
    {
      // Defaults to the Speech test id unless the caller passes another one.
      TestId = testId;
    }
  }
}
