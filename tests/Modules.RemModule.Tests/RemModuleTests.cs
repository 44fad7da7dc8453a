using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Recd;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Modules.RemModule.ViewModels.Mpo;
using Modules.RemModule.ViewModels.Recd;
using Modules.RemModule.ViewModels.ReXr;
using Tests.Shared;
using Xunit;

namespace Modules.RemModule.Tests
{
    /// <summary>
    /// The REM module as the program opens it on an AWRC whose probes hear its speaker 10 dB up, and
    /// both microphones what the ear (or coupler) adds to the speaker.
    /// </summary>
    public class RemModuleTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "rem-" + Guid.NewGuid().ToString("N"));
        private readonly IHardware m_hardware;
        private double m_ear;
        private RemModule m_module;

        public RemModuleTests()
        {
            m_hardware = AwrcHardware.Plug("rem-awrc", 10, f => m_ear);
        }

        public void Dispose()
        {
            m_module?.Deactivate();
            ((IDisposable)m_hardware.Device).Dispose();
            CModeSwitch.Unplug("rem-awrc");
            ModuleStart.Close(m_dir);
        }

        /// <summary>The program's start, then the REM module opened on the test.</summary>
        private RemModule Open(TestId testId)
        {
            // The audio tracks stay where they are for the program's run (its REM core keeps the playlists it found).
            var tracks = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rem-tracks")).FullName;
            File.WriteAllText(Path.Combine(tracks, "IstsMpo.playlist"), "[Tracks]\nists.wav\n");
            File.WriteAllBytes(Path.Combine(tracks, "ists.wav"), new byte[0]);
            var module = ModuleStart.Create(ModuleId.Rem, m_hardware, m_dir, controller => new ModuleCreator().CreateModule(controller), new Dictionary<string, object> { ["AudioTracksPath"] = tracks });
            module.Parameters = new List<object> { testId };
            module.Activate();
            return m_module = (RemModule)module;
        }

        private static ISession RemSession(Earside earside) => DatabaseManager.Sessions.Single(s => s.ModuleId == ModuleId.Rem && s.Earside == earside);

        // The MPO signal (ISTS) is the track of the module's playlist (the stand-in plays it as white
        // noise until ended). MPO starts in dual plot, the default, plays its track twice and stores
        // each ear's maximum, with its signal whatever the side panel picks.
        [Fact]
        public void MpoStartedInDualPlotEndsAfterItsRunsWithEachEarsMaximumStored()
        {
            var module = Open(TestId.MPO);

            var mpo = Assert.IsType<MpoTestViewModel>(module.ViewModel.SelectedTest);
            mpo.RemSignalsViewModel.SignalType = SignalType.PinkNoise;
            Assert.True(mpo.UseDualPlot);
            mpo.StartCommand.Execute(null);
            Assert.True(mpo.IsRunning);
            // Each ear measured, the track plays to its end twice (the number of runs).
            var control = mpo.RemViewModel.RemCore.MpoControl;
            AwrcHardware.WaitWhile(() => control.MakeMpo(Earside.Left).Length == 0 || control.MakeMpo(Earside.Right).Length == 0);
            CPixMediaFileProducer.EndFiles();
            Assert.True(mpo.IsRunning);
            CPixMediaFileProducer.EndFiles();

            Assert.False(mpo.IsRunning);
            foreach (var earside in new[] { Earside.Left, Earside.Right })
            {
                var curve = RemSession(earside).OfType<ReXrDataSet>().Single(d => d.TestId == TestId.MPO).Single();
                // 90 dB of white noise put 70.2 dB in the third octave at 1 kHz; the probe hears 10 dB more.
                Assert.InRange(curve.Points.Single(p => p.Frequency == 1000).Output, 79.5, 81);
                Assert.Equal(90, curve.Conditions.SignalLevel);
                Assert.Equal(SignalType.IstsMpo, curve.Conditions.SignalType);
            }
        }

        // The client's stored audiogram (40 dB HL on the left) is open when REM opens on REUR.
        [Fact]
        public void ReurOpenedFirstGivesItsSiiFromAStoredAudiogram()
        {
            var audiogram = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.Threshold, AudioMode = AudioMode.HL };
            foreach (var frequency in new[] { 250, 500, 1000, 2000, 4000, 8000 }) audiogram.Add(new AudiometryDataPoint(frequency, 40));
            DatabaseManager.SetSession(new SimpleSession(ModuleId.Aud, Earside.Both) { new AudiometryDataSet { audiogram } });
            var module = Open(TestId.REUR);

            var reur = Assert.IsType<ReXrTestViewModel>(module.ViewModel.SelectedTest);
            reur.StartCommand.Execute(null);
            // Stopped (as its Stop button does) at its first reading, which the noise repeating each
            // block gives whole: an auto stop comes on the stand-in's thread, from which the data set
            // made on the test's thread can't be changed under Mono (its Dispatcher.Invoke never returns).
            AwrcHardware.WaitWhile(() => reur.RemCore.GetResult(Earside.Left) == null);
            reur.StopCommand.Execute(null);

            var curve = RemSession(Earside.Left).OfType<ReXrDataSet>().Single(d => d.TestId == TestId.REUR).Single();
            Assert.NotNull(curve.SII);
            Assert.Equal(REMSIICalculator.CalculateSII(audiogram, curve.Points), curve.SII);
        }

        // RECD measured in the coupler, then in an ear that adds 6 dB: the ear run plays the coupler
        // run's signal level, so the RECD is the ear's 6 dB.
        [Fact]
        public void RecdEarRunIsStoredAtTheCouplerRunsLevel()
        {
            var module = Open(TestId.RECD);

            var recd = Assert.IsType<RecdTestViewModel>(module.ViewModel.SelectedTest);
            recd.StartCouplerCommand.Execute(null);
            AwrcHardware.WaitWhile(() => recd.IsRunning);
            m_ear = 6;
            recd.StartEarCommand.Execute(null);
            AwrcHardware.WaitWhile(() => recd.IsRunning);

            Assert.False(recd.IsRunning);
            var curve = RemSession(module.ViewModel.Earside).OfType<RecdDataSet>().Single().Single();
            Assert.All(curve.CalcRecd(), p => Assert.InRange(p.Gain, 5.5, 6.5));

            // REUR, picked next from the test list, plays its own level, not the coupler run's, over its first
            // readings (each reaches the core's level regulator before the test).
            var reur = module.ViewModel.Tests.OfType<ReXrTestViewModel>().Single(t => t.TestId == TestId.REUR);
            module.ViewModel.SelectedTest = reur;
            int readings = 0;
            NewRmsDelegate onRms = (e, r, p) => readings++;
            reur.RemCore.OnRms += onRms;
            reur.StartCommand.Execute(null);
            AwrcHardware.WaitWhile(() => readings < 4);
            reur.StopCommand.Execute(null);
            reur.RemCore.OnRms -= onRms;
            Assert.Equal<double>(reur.Level, reur.RemCore.TestSignal.Level);
        }
    }
}
