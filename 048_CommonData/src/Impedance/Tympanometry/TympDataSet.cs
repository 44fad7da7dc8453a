/*
 * Data set of TympCurveData entries whose constructors both set TestId to Tymp; CreateCurve
 * returns a new curve on the set's Dispatcher without adding it.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Impedance.Tympanometry
{
    public class TympDataSet : CollectionDataSet<TympCurveData>
    {
        public TympDataSet() : this(null, null)
        {
        }

        internal TympDataSet(ISession session, object dbId) : base(session, dbId)
        {
            TestId = TestId.Tymp;
        }

        public TympCurveData CreateCurve()
        {
            return new TympCurveData(Dispatcher);
        }
    }
}
