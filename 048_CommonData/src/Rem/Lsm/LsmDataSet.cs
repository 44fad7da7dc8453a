/*
 * Live speech map data set over LsmCurveData. The serialization constructor passes a null session
 * and database id, and the internal constructor sets TestId, with LiveSpeechMap as the default.
 */
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.Lsm
{
  public class LsmDataSet : BaseRemDataSet<LsmCurveData>
  {
    /// <summary>
    /// Used for serialization
    /// </summary>
    public LsmDataSet() : this(null, null)
    {
    }

    internal LsmDataSet(ISession session, object dbId, TestId testId = TestId.LiveSpeechMap) : base(session, dbId)
    {
      TestId = testId;
    }
  }
}
