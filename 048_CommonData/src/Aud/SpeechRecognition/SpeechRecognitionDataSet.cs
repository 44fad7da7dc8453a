using System.Linq;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.SpeechRecognition
{
    /// <summary>
    /// Speech recognition (SRT) curves of a session, one per ear, transducer and audio mode.
    /// </summary>
    public class SpeechRecognitionDataSet : BaseAudDataSet<SpeechRecognitionCurveData>
    {
        public SpeechRecognitionDataSet() : this(null, null)
        {
        }

        internal SpeechRecognitionDataSet(ISession session, object dbKey) : base(TestId.SpeechRecognition, session, dbKey)
        {
        }

        /// <summary>
        /// The first curve of the ear and audio mode recorded with <paramref name="transducer"/>;
        /// a null transducer finds a curve recorded without one.
        /// </summary>
        public SpeechRecognitionCurveData GetCommonData(Earside earside, ITransducer transducer, AudioMode audioMode) =>
            this.FirstOrDefault(c => c != null && c.Earside == earside && c.AudioMode == audioMode &&
                                     c.TransducerData?.Transducer?.Id == transducer?.Id);
    }
}
