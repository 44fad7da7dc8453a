/*
 * Collection data set of VoDataImage entries whose constructors both set TestId to VideoOtoscopy.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Vo
{
    public class VoDataSet : CollectionDataSet<VoDataImage>
    {
        public VoDataSet() : this(null, null)
        {
        }

        internal VoDataSet(ISession session, object dbId) : base(session, dbId)
        {
            TestId = TestId.VideoOtoscopy;
        }
    }
}
