/*
 * Tests PercentileProcessor, which keeps per-ear output percentiles and a long-term average (LTAS)
 * of single-point frames. The first test checks ear separation and reset. The second checks that
 * old frames age out after ProcessTime and that the LTAS comes from ProcessLtas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Modules.RemModule.ViewModels.RemCommon;
using Xunit;

namespace Modules.RemModule.Tests
{
    public class PercentileProcessorTests
    {
        /// <summary>
        /// One probe point at 1000 Hz with a 60 dB input and the given output.
        /// </summary>
        private static ProbePoint[] Frame(double output) => new[] { new ProbePoint(1000, 60, output) };

        [Fact]
        public void EachEarGetsItsOwnPercentilesAndPowerAverage()
        {
            var processor = new PercentileProcessor(new List<int> { 30, 90 }, Earside.Both);
            // Sorted, the ten left outputs run 40 to 90. The expected 30th and 90th percentiles
            // are 55 and 90.
            foreach (var level in new[] { 50.0, 70, 60, 80, 40, 90, 65, 55, 75, 45 }) processor.Process(Earside.Left, Frame(level));
            // A single right frame gives that one value for both percentiles.
            processor.Process(Earside.Right, Frame(30));

            PercentileDataPoint[] left = null;
            Assert.True(processor.GetPercentiles(Earside.Left, ref left));
            Assert.Equal(new[] { 55.0, 90 }, left.Single().OutputPercentiles);
            // The power mean lies above the dB mean (65) of the frames.
            Assert.InRange(left.Single().OutputLtas.Value, 80, 82);

            PercentileDataPoint[] right = null;
            Assert.True(processor.GetPercentiles(Earside.Right, ref right));
            Assert.Equal(new[] { 30.0, 30 }, right.Single().OutputPercentiles);

            // Resetting one ear leaves the other's data in place.
            processor.Reset(Earside.Left);
            Assert.False(processor.GetPercentiles(Earside.Left, ref left));
            Assert.True(processor.GetPercentiles(Earside.Right, ref right));
        }

        [Fact]
        public void StableFramesGiveTheLtas_OldFramesLeaveTheWindow()
        {
            var processor = new PercentileProcessor(new List<int> { 50 }, Earside.Left) { ProcessTime = TimeSpan.FromMilliseconds(200) };
            processor.Process(Earside.Left, Frame(90));
            // The 300 ms wait is longer than the 200 ms ProcessTime, so the 90 dB frame leaves the
            // window and only 40 remains.
            Thread.Sleep(300);
            processor.Process(Earside.Left, Frame(40));
            processor.ProcessLtas(Earside.Left, Frame(60));
            // The processor was made for the left ear, and after this right frame it still has no
            // result for the right ear.
            processor.Process(Earside.Right, Frame(70));

            PercentileDataPoint[] points = null;
            Assert.True(processor.GetPercentiles(Earside.Left, ref points));
            Assert.Equal(new[] { 40.0 }, points.Single().OutputPercentiles);
            Assert.Equal(60, points.Single().OutputLtas.Value, 6);
            Assert.False(processor.GetPercentiles(Earside.Right, ref points));
        }
    }
}
