/*
 * A data set of SISI curves tagged with the Sisi test id, which creates curves on its own
 * dispatcher.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Sisi
{
  public class SisiDataSet : BaseAudDataSet<SisiCurveData>
  {
    public SisiDataSet() : this(null, null)
    {
    }

    internal SisiDataSet(ISession session, object dbId) : base(TestId.Sisi, session, dbId)
    {
    }

    public SisiCurveData CreateCurve(Earside earside)
    {
      // The new curve is returned but not added to the set, and its ear is set through the
      // initializer after construction.
      return new SisiCurveData(Dispatcher){Earside = earside};
    }
  }
}
