/*
 * Audiometry data set for VRA tests that also carries a string test log; TestId comes from the
 * caller or keeps the base default.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Data.VROA
{
    public class VROADataSet : AudiometryDataSet
    {
        protected IObservableCollection<string> m_testLogData;

        public VROADataSet(TestId testId) : this(null, null)
        {
            TestId = testId;
        }

        public VROADataSet() : this(null, null) { }

        internal VROADataSet(ISession session, object dbId) : base(session, dbId)
        {
        }

        public override void Clear()
        {
            base.Clear();
            m_testLogData?.Clear();
        }

        /// <summary>
        /// Left out of JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IObservableCollection<string> TestLogData
        {
            get { return m_testLogData; }
            set { m_testLogData = value; }
        }

        /// <summary>
        /// The clone receives the same TestLogData collection, not a copy, so Clear on either
        /// object empties the log for both.
        /// </summary>
        public override object Clone()
        {
            var cloneObj = (VROADataSet) CloneDataSet();
            cloneObj.TestLogData = TestLogData;
            return cloneObj;
        }
    }
}
