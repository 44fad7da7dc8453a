/*
 * Checks how AudiometryDataSet picks one threshold curve for an ear. A common audiogram falls back
 * to a free-field curve when the ear has no air curve. A lookup by transducer type passes over
 * curves that carry no TransducerData.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using Xunit;

namespace Common.Data.Tests
{
    public class AudiometryDataSetTests
    {
        [Fact]
        public void CommonAudiogramFallsBackToTheFreeFieldCurveWhenTheEarHasNoAirCurve()
        {
            var set = new AudiometryDataSet();
            var freeField = new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Threshold, TransducerData = new TransducerData { Type = TransducerType.FF } };
            freeField.Add(new AudiometryDataPoint(1000, 30));
            set.Add(freeField);
            // A bone curve on the same ear is not taken as the common audiogram; the free-field
            // curve added before it is.
            set.Add(new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Threshold, TransducerData = new TransducerData { Type = TransducerType.Bone } });

            Assert.Same(freeField, set.GetCommonAudiogram(Earside.Right));
            Assert.Null(set.GetCommonAudiogram(Earside.Left));
        }

        [Fact]
        public void AudiogramOfATransducerTypeSkipsACurveWithoutTransducerData()
        {
            var set = new AudiometryDataSet();
            // This curve comes first and has no TransducerData, so the lookup has to pass over it
            // to reach the bone curve added after it.
            set.Add(new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Threshold });
            var bone = new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Threshold, TransducerData = new TransducerData { Type = TransducerType.Bone } };
            set.Add(bone);

            Assert.Same(bone, set.GetAudiogram(Earside.Right, TransducerType.Bone));
        }
    }
}
