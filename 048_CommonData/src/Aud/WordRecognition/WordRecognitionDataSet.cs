using System.Linq;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.WordRecognition
{
    /// <summary>
    /// Word recognition curves of a session (score, MCL and UCL curves per ear and transducer).
    /// </summary>
    public class WordRecognitionDataSet : BaseAudDataSet<WordRecognitionCurveData>
    {
        public WordRecognitionDataSet() : this(null, null)
        {
        }

        internal WordRecognitionDataSet(ISession session, object dbKey) : base(TestId.WordRecognition, session, dbKey)
        {
        }

        /// <summary>
        /// The first curve of the ear, threshold type and audio mode recorded with
        /// <paramref name="transducer"/> (a null transducer finds a curve recorded without one);
        /// a null <paramref name="aided"/> matches aided and unaided curves.
        /// </summary>
        public WordRecognitionCurveData GetCommonData(Earside earside, ThresholdType thresholdType, ITransducer transducer, AudioMode audioMode, bool? aided = null) =>
            this.FirstOrDefault(c => c != null && c.Earside == earside && c.ThresholdType == thresholdType &&
                                     c.AudioMode == audioMode && (aided == null || c.IsAided == aided) &&
                                     c.TransducerData?.Transducer?.Id == transducer?.Id);
    }
}
