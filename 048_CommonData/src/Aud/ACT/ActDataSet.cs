/*
 * Data set for the ACT test under TestId.Act; CreateCurve builds curves sharing this set's
 * Dispatcher.
 */
using Common.Data.Aud.ACT;
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.ACT;

public class ActDataSet : BaseAudDataSet<ActCurveData>
{
    public ActDataSet()
        : this(null, null) { }

    internal ActDataSet(ISession session, object dbId)
        : base(TestId.Act, session, dbId) { }

    public ActCurveData CreateCurve()
    {
        return new ActCurveData(this.Dispatcher);
    }
}
