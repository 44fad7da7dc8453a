/*
 * REM data set of RemCurveData whose TestId is given by the caller; the parameterless constructor,
 * or any call without a testId, leaves it at TestId.None.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Rem.ReXr
{
    public class ReXrDataSet : BaseRemDataSet<RemCurveData>
    {
        public ReXrDataSet() : this(null, null)
        {
        }

        public ReXrDataSet(TestId testId) : this(null, null, testId)
        {
        }

        internal ReXrDataSet(ISession session, object dbId, TestId testId = TestId.None) : base(session, dbId)
        {
            TestId = testId;
        }
    }
}
