/*
 * Tone decay data set registered under TestId.ToneDecay, holding tone decay curves.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.ToneDecay
{
    public class ToneDecayDataSet : BaseAudDataSet<ToneDecayCurveData>
    {
        public ToneDecayDataSet() : this(null, null)
        {
        }

        internal ToneDecayDataSet(ISession session, object dbId)
#pragma warning disable 618
            : base(TestId.ToneDecay, session, dbId)
#pragma warning restore 618
        {
        }
        /// <summary>
        /// Builds a curve on this set's Dispatcher without adding it to the set.
        /// </summary>
        public ToneDecayCurveData CreateCurve() => new ToneDecayCurveData(Dispatcher);
    }
}
