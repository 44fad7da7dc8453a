/*
 * Data set of ReflexDataLine entries whose constructors both set TestId to Reflex; CreateDataLine
 * returns a new line on the set's Dispatcher without adding it.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Impedance.Reflex
{
    public class ReflexDataSet : CollectionDataSet<ReflexDataLine>
    {
        public ReflexDataSet() : this(null, null)
        {
        }

        internal ReflexDataSet(ISession session, object dbId) : base(session, dbId)
        {
            TestId = TestId.Reflex;
        }

        public ReflexDataLine CreateDataLine()
        {
            return new ReflexDataLine(Dispatcher);
        }
    }
}
