/*
 * A data set of RECD curves, with RECD as the default TestId. It can find the first curve that
 * holds a usable RECD.
 */
using System.Linq;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.Recd
{
  public class RecdDataSet : BaseRemDataSet<RecdCurveData>
  {
    /// <summary>
    /// Use for serialization
    /// </summary>
    public RecdDataSet() : this(null)
    {
    }

    internal RecdDataSet(ISession session, object dbId = null, TestId testId = TestId.RECD) : base(session, dbId)
    {
      TestId = testId;
    }

    /// <summary>
    /// Returns the first curve in collection order whose HaveRecd is true, which needs ear points
    /// plus either coupler points or IsCalculated. It returns null if there is no such curve.
    /// </summary>
    public RecdCurveData GetRecd() => this.FirstOrDefault(c => c.HaveRecd);
    public bool HaveRecd() => GetRecd() != null;
  }
}
