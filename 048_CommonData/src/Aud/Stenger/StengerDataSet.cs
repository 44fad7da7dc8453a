/*
 * Stenger data set registered under TestId.Stenger, whose curves' results combine into one overall
 * result.
 */
using System.Linq;
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Stenger
{
    public class StengerDataSet : BaseAudDataSet<StengerCurveData>
    {
        public StengerDataSet() : this(null, null)
        {
        }

        internal StengerDataSet(ISession session, object dbId)
#pragma warning disable 618
            : base(TestId.Stenger, session, dbId)
#pragma warning restore 618
        {
        }

        /// <summary>
        /// Null when no curve has a result; otherwise true if any curve's result is true, so {null,
        /// false} gives false and {false, true} gives true.
        /// </summary>
        public bool? GetStengerResult()
        {
            if (!this.Any(c => c?.GetResult() != null)) return null;
            return this.FirstOrDefault(c => c?.GetResult() == true) != null;
        }

        public StengerCurveData CreateCurve() => new StengerCurveData(Dispatcher);
    }
}
