/*
 * Checks which point of a word recognition curve WrCalculator picks under each calculation method.
 * It also checks that the result follows a change of method, a point edited in place and a removed
 * curve.
 */
using Common.Config.TestSettings.Aud.Speech;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Xunit;

namespace Common.Data.Tests
{
    public class WrCalculatorTests
    {
        [Fact]
        public void TheWordRecognitionScoreFollowsTheMethodAndTheCurve()
        {
            var curve = new WordRecognitionCurveData();
            curve.Add(new SpeechDataPoint { Level = 50, FixedScore = 80 });
            curve.Add(new SpeechDataPoint { Level = 40, FixedScore = 80 });
            var last = new SpeechDataPoint { Level = 60, FixedScore = 60, MaskingLevel = 30 };
            curve.Add(last);
            var calculator = new WrCalculator(WrCalcualtionMethod.BestWord, curve);

            // The 50 and 40 dB points tie at a score of 80: BestWord gives 50 and BestDiff gives
            // 40.
            Assert.Equal(50, calculator.Level);

            calculator.WrCalcualtionMethod = WrCalcualtionMethod.BestDiff;
            Assert.Equal(40, calculator.Level);

            calculator.WrCalcualtionMethod = WrCalcualtionMethod.LastWord;
            Assert.Equal(60, calculator.Score);
            Assert.Equal(30, calculator.MaskingLevel);

            // The last point, edited in place to 90, becomes the best once the method is set
            // again.
            last.FixedScore = 90;
            calculator.WrCalcualtionMethod = WrCalcualtionMethod.BestWord;
            Assert.Equal(60, calculator.Level);

            calculator.Curve = null;
            Assert.Null(calculator.Score);
        }
    }
}
