using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.ViewModels.Setup;
using Moq;
using Xunit;

namespace Modules.VROAModule.Tests
{
    /// <summary>The traditional VRA test: its log of trials and the places of its no-sound trials.</summary>
    public class TraditionalVraTests
    {
        private static VRAPoint Point(long time, int frequency, double level, VRAResult result, bool isNst = false) =>
            new VRAPoint { CreatedTime = time, Frequency = frequency, Level = level, Result = result, IsNst = isNst };

        /// <summary>A module controller with the settings the VRA log reads (their defaults).</summary>
        internal static Mock<IModuleController> Controller()
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.GetSetting<VROASettings>()).Returns(new VROASettings());
            settings.Setup(s => s.GetSetting<VRACommonSettings>()).Returns(new VRACommonSettings());
            settings.Setup(s => s.GetSetting<GeneralSettings>()).Returns(new GeneralSettings());
            var controller = new Mock<IModuleController>();
            controller.Setup(c => c.SettingsManager).Returns(settings.Object);
            return controller;
        }

        [Fact]
        public void TheLogTabulatesTheTrialsOfEachEarAndFrequencyAndScoresTheNoSoundTrials()
        {
            var controller = Controller();

            var dataSet = new VROADataSet(TestId.TraditionalVRA);
            dataSet.Add(new AudiometryCurveData
            {
                Earside = Earside.Left,
                TransducerData = new TransducerData { Type = TransducerType.AC },
                ExtraData = new VRALogData
                {
                    Points = new List<VRAPoint>
                    {
                        Point(1, 750, 40, VRAResult.Present),
                        Point(2, 750, 30, VRAResult.Absent),
                        Point(3, 750, 40, VRAResult.Present),
                        Point(5, 1000, 40, VRAResult.Absent, true),
                        Point(4, 1000, 40, VRAResult.Present, true),
                    }
                }
            });

            var log = new VRALoggingViewModel(controller.Object, true) { HideEmptyCells = true, DataSet = dataSet };

            // The four standard frequencies and the one logged; no-sound trials make no column.
            var table = Assert.Single(log.LoggingTables);
            Assert.Equal(new[] { 500, 750, 1000, 2000, 4000 }, table.Frequencies);
            var column = table.Columns.Single(c => c.Equals(750, Earside.Left, TransducerType.AC));
            // A response and a lower level without one share a row; a response after no response opens the next.
            Assert.Equal(new[] { 30.0, 40.0 }, column.Cells.Select(c => c.Level));
            Assert.Equal(new[] { VRAResult.Absent, VRAResult.Undefined }, column.Cells[0].VRAResults.Select(r => r.Result).ToArray());
            Assert.Equal(new[] { VRAResult.Present, VRAResult.Present }, column.Cells[1].VRAResults.Select(r => r.Result).ToArray());
            Assert.Equal(40, column.MinimumResult);

            // No-sound trials are numbered in the order they were given; half drew a response.
            Assert.Equal(new[] { VRAResult.Present, VRAResult.Absent }, log.NstTable.Select(n => n.Result).ToArray());
            Assert.Equal(new[] { 1, 2 }, log.NstTable.Select(n => n.Index));
            Assert.Equal(50.0, log.NstXPct);

            log.DeleteLastNstPoint();
            Assert.Equal(100.0, log.NstXPct);
            Assert.Equal(4, ((VRALogData)dataSet.Single().ExtraData).Points.Count);
        }

        // A trial logged as no response and then changed to a response is followed, one level lower,
        // by a trial in the same row, as after a response logged straight away.
        [Fact]
        public void ATrialChangedToAResponseKeepsTheNextLowerTrialInItsRow()
        {
            var points = new List<VRAPoint>();
            var dataSet = new VROADataSet(TestId.TraditionalVRA);
            dataSet.Add(new AudiometryCurveData
            {
                Earside = Earside.Left,
                TransducerData = new TransducerData { Type = TransducerType.AC },
                ExtraData = new VRALogData { Points = points }
            });
            var log = new VRALoggingViewModel(Controller().Object, true) { HideEmptyCells = true, DataSet = dataSet };

            // As the traditional test logs: the point goes into the log data, then into the table.
            void Log(VRAResult result, double level, bool replace = false)
            {
                var point = new LoggingPointViewModel(Earside.Left, TransducerType.AC, 1000, level, result, false);
                if (replace)
                    points.RemoveAt(points.Count - 1);
                points.Add(point.VRAPoint);
                if (replace)
                    log.ReplaceLastLogPoint(point);
                else
                    log.AddLogPoint(point);
            }

            Log(VRAResult.Absent, 40);
            Log(VRAResult.Present, 40, true);
            Log(VRAResult.Absent, 30);

            var column = log.LoggingTables.Single().Columns.Single(c => c.Equals(1000, Earside.Left, TransducerType.AC));
            Assert.Equal(new[] { 30.0, 40.0 }, column.Cells.Select(c => c.Level));
            Assert.Equal(new[] { VRAResult.Absent }, column.Cells[0].VRAResults.Select(r => r.Result).ToArray());
            Assert.Equal(new[] { VRAResult.Present }, column.Cells[1].VRAResults.Select(r => r.Result).ToArray());
        }

        [Fact]
        public void OneTrialOfEachBlockIsSilentAtThePercentGivenAndNoneWhenTheyAreOff()
        {
            var settings = new VROASettings { EnableNST = true, NoSoundTrialsPercent = 25 };
            var sequencer = new NSTSequencer(settings);

            var trials = Enumerable.Range(0, 12).Select(_ => sequencer.Next()).ToList();
            for (int block = 0; block < 3; block++)
                Assert.Single(trials.Skip(block * 4).Take(4), silent => silent);

            settings.EnableNST = false;
            Assert.DoesNotContain(true, Enumerable.Range(0, 8).Select(_ => sequencer.Next()));
        }
    }
}
