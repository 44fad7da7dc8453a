/*
 * Data set for the Ablb test under TestId.Ablb; CreateCurve builds curves sharing its Dispatcher.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Ablb;

public class AblbDataSet : BaseAudDataSet<AblbCurveData>
{
    public AblbDataSet()
        : this(null, null) { }

    internal AblbDataSet(ISession session, object dbId)
        : base(TestId.Ablb, session, dbId) { }

    public AblbCurveData CreateCurve()
    {
        return new AblbCurveData(this.Dispatcher);
    }
}
