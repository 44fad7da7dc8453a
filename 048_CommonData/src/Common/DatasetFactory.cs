/*
 * Builds the empty data set class that holds the results of one test, from its test id, with the
 * session and database key passed on to its constructor. Some classes serve several ids. The live
 * speech map ids share one class, the real-ear ids share another, and the VRA and VNG variants
 * each share one. An id that falls in the Hit range gets a Hit data set. Any other id gives null,
 * and no session is set in that case.
 */
using Common.Data.Aud.Ablb;
using Common.Data.Aud.ACT;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.QuickSin;
using Common.Data.Aud.Sisi;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.Stenger;
using Common.Data.Aud.ToneDecay;
using Common.Data.Aud.WordRecognition;
using Common.Data.Hit.Common;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Data.Rem.Lsm;
using Common.Data.Rem.OcclusionEffect;
using Common.Data.Rem.Percentile;
using Common.Data.Rem.Recd;
using Common.Data.Rem.ReXr;
using Common.Data.Tinnitus;
using Common.Data.Vng;
using Common.Data.Vo;
using Common.Data.VROA;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Common
{
    /// <summary>
    /// Creates the data set class that holds a test's data, for a store that reads it back.
    /// </summary>
    public static class DatasetFactory
    {
        /// <summary>
        /// The empty data set for <paramref name="testId"/>, in <paramref name="session"/> under
        /// <paramref name="dbKey"/>; null for a test that has no data set class.
        /// </summary>
        public static IDataSet CreateDataSet(TestId testId, ISession session, object dbKey = null)
        {
            IDataSet dataSet;
            switch (testId)
            {
                case TestId.Audiometry: dataSet = new AudiometryDataSet(session, dbKey); break;
                case TestId.SpeechRecognition: dataSet = new SpeechRecognitionDataSet(session, dbKey); break;
                case TestId.WordRecognition: dataSet = new WordRecognitionDataSet(session, dbKey); break;
                case TestId.QuickSin: dataSet = new QuickSinDataSet(session, dbKey); break;
                case TestId.ToneDecay: dataSet = new ToneDecayDataSet(session, dbKey); break;
                case TestId.Stenger: dataSet = new StengerDataSet(session, dbKey); break;
                case TestId.Sisi: dataSet = new SisiDataSet(session, dbKey); break;
                case TestId.Ablb: dataSet = new AblbDataSet(session, dbKey); break;
                case TestId.Act: dataSet = new ActDataSet(session, dbKey); break;
                case TestId.RECD: dataSet = new RecdDataSet(session, dbKey); break;
                case TestId.REOE: dataSet = new OcclusionDataSet(session, dbKey); break;
                case TestId.LiveSpeechMap:
                // Both speech map ids share LsmDataSet, and the id is handed to its constructor
                // along with the session and key.
                case TestId.HlLiveSpeechMap: dataSet = new LsmDataSet(session, dbKey, testId); break;
                case TestId.Percentiles: dataSet = new PercentileDataSet(session, dbKey, testId); break;
                case TestId.Target:
                case TestId.REUR:
                case TestId.REUG:
                case TestId.REIG:
                case TestId.REAR:
                case TestId.REAG:
                case TestId.REOR:
                case TestId.REOG:
                case TestId.MPO:
                case TestId.EarPlug:
                case TestId.HearingAid:
                case TestId.EarMold:
                case TestId.OpenFit:
                case TestId.OpenFitUnaided:
                // Every real-ear measurement, aided or unaided, and the MPO and fitting-type ids
                // all map to ReXrDataSet, which is given the id.
                case TestId.OmniShield: dataSet = new ReXrDataSet(session, dbKey, testId); break;
                case TestId.Tymp: dataSet = new TympDataSet(session, dbKey); break;
                case TestId.Reflex: dataSet = new ReflexDataSet(session, dbKey); break;
                case TestId.VideoOtoscopy: dataSet = new VoDataSet(session, dbKey); break;
                case TestId.Tinnitus: dataSet = new TinnitusDataSet(session, dbKey); break;
                case TestId.VROA:
                case TestId.TraditionalVRA:
                // The three VRA ids share VROADataSet, but unlike the shared classes above, no id
                // is passed to it.
                case TestId.ScreeningVRA: dataSet = new VROADataSet(session, dbKey); break;
                case TestId.VngGaze:
                case TestId.VngCaloric:
                case TestId.VngSpontaneous:
                case TestId.VngSmoothPursuit:
                case TestId.VngOptokinetic:
                // VngTestDataSet takes the id as its first argument, before the session and key,
                // unlike the other constructors here.
                case TestId.VngSaccade: dataSet = new VngTestDataSet(testId, session, dbKey); break;
                default:
                    // This check depends on the numeric order of the enum: any id from Hit through
                    // HitReserveLast, both ends included, maps to HitDataSet. It is only reached
                    // for ids that no explicit case above matched.
                    if (testId >= TestId.Hit && testId <= TestId.HitReserveLast)
                    {
                        dataSet = new HitDataSet(session, dbKey, testId);
                        break;
                    }
                    // This return skips the Session assignment below, so callers must handle null
                    // for a test with no data set class.
                    return null;
            }
            // The session is assigned on every created data set, whatever its constructor already
            // did with it.
            dataSet.Session = session;
            return dataSet;
        }
    }
}
