using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Modules.HitModule.ViewModels;
using Modules.HitModule.ViewModels.Tests;
using Tests.Shared;
using Xunit;

namespace Modules.HitModule.Tests
{
    public class HitResultTestTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "hit-" + Guid.NewGuid().ToString("N"));
        // The box's speaker reaches the reference microphone 5 dB down; the aid gives 20 dB.
        private readonly IHardware m_hardware = AwrcHardware.Plug("hit-rtg", 20, 5);

        public void Dispose()
        {
            ((IDisposable)m_hardware.Device).Dispose();
            CModeSwitch.Unplug("hit-rtg");
            SuiteProps.UnRegister<KeyMapSettings>();
            ModuleStart.Close(m_dir);
        }

        /// <summary>The HIT module as the program's start opens it on the AWRC, with the key map the program ships.</summary>
        private HitModuleViewModel Open()
        {
            var protectedSettings = new Dictionary<string, object> { ["ProtectedSettingsPath"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Settings") };
            var module = ModuleStart.Create(ModuleId.Hit, m_hardware, m_dir, controller => new ModuleCreator().CreateModule(controller), protectedSettings);
            SuiteProps.Register<KeyMapSettings>(new KeyMapSettings());
            module.Activate();
            return (HitModuleViewModel)((HitModule)module).ViewModel;
        }

        /// <summary>
        /// Starts a test and waits for its view model to tell the end of the run, which it does once it
        /// has stored the result (the test itself is seen to end before).
        /// </summary>
        private static void RunToEnd(INotifyPropertyChanged viewModel, ICommand start, Func<bool> isRunning)
        {
            using (var ended = new ManualResetEventSlim())
            {
                PropertyChangedEventHandler onChanged = (sender, args) => { if (args.PropertyName == "IsRunning" && !isRunning()) ended.Set(); };
                viewModel.PropertyChanged += onChanged;
                start.Execute(null);
                Assert.True(ended.Wait(30000));
                viewModel.PropertyChanged -= onChanged;
            }
        }

        // Ctrl+X through the module's keys switches it to the left ear, whose session then holds
        // the curves. OSPL90 on octave tones, with an aid chosen after the module opened as its setup tab
        // chooses one: the curve is stored under that aid's name. Reference test gain with the
        // custom frequencies of the test settings: an empty list is refused; on 500 Hz and 2 kHz
        // each tone is regulated to the 60 dB reference (the speaker plays 65 dB). Stopped while the
        // gain is short of the target (the OSPL90's HFA, 90 dB in and 20 dB gain, less 77: 33 dB) it
        // stores nothing; with the target at the aid's gain (97 less 77: 20 dB) the test ends there
        // with its result, which is stored in the ear's session. An input/output curve holds the aid too.
        [Fact]
        public void ReferenceTestGainOnTheSettingsFrequenciesIsStoredOnlyWhenItEndsAtTheTarget()
        {
            var hit = Open();
            var wrapper = (BaseHitTestWrapperViewModel)hit.SelectedTest;
            // One side: without a dispatcher the data of both would come on two threads at once.
            hit.HitCore.UseMicrophone = Earside.Left;
            HitDataSet DataSet(TestId id) => DatabaseManager.Sessions.SingleOrDefault(s => s.ModuleId == ModuleId.Hit && s.Earside == Earside.Left)
                ?.OfType<HitDataSet>().SingleOrDefault(d => d.TestId == id);
            Assert.True(hit.Module.KeyboardHandler.HandleKeyDown(new KeyEvent(Key.X, ModifierKeys.Control), false));
            Assert.Equal(Earside.Left, hit.Earside);
            hit.HearingAidManager.SetHearingAid(Earside.Both, new HearingAidSettings("Mine"));
            hit.HitSettings.MeasurementSettings.OctaveBands = 1;
            var ospl90 = wrapper.Tests.OfType<FrequencyTestViewModel>().Single(t => t.TestId == TestId.Ospl90);
            wrapper.SelectedTest = ospl90;
            RunToEnd(ospl90, ospl90.StartCommand, () => ospl90.IsRunning);
            Assert.Equal("Mine", DataSet(TestId.Ospl90).OfType<HitProbeCurveData>().Single().Conditions.HearingAidInfo.Name);

            var test = wrapper.Tests.OfType<HitResultTestViewModel>().Single(t => t.TestId == TestId.ReferenceTestGain);
            wrapper.SelectedTest = test;
            double? Stored() => DataSet(TestId.ReferenceTestGain)?.RTG;
            var settings = hit.HitSettings.HitTestSettings;
            settings.RefTestGainFrequencyToUse = FrequencyToUse.Custom;
            settings.RefTestGainCustomFrequencies.Clear();
            test.StartCommand.Execute(null);
            Assert.False(test.IsRunning);

            settings.RefTestGainCustomFrequencies.Add(500);
            settings.RefTestGainCustomFrequencies.Add(2000);
            test.StartCommand.Execute(null);
            AwrcHardware.WaitWhile(() => ((IReferenceGainTest)test.HitTest).Gain == null);
            test.StopCommand.Execute(null);
            Assert.Equal(HitTestState.Stopped, test.TestState);
            Assert.Null(Stored());

            hit.HitControl.Ospl90Hfa = 97;
            RunToEnd(test, test.StartCommand, () => test.IsRunning);

            Assert.Equal(HitTestState.ResultReady, test.TestState);
            Assert.Equal(2000, hit.HitCore.TestSignal.Frequency);
            Assert.InRange(hit.HitCore.TestSignal.Level, 64, 66);
            Assert.InRange(Stored().Value, 19, 21);

            var inputOutput = wrapper.Tests.OfType<HitResultTestViewModel>().Single(t => t.TestId == TestId.InputOutput);
            wrapper.SelectedTest = inputOutput;
            settings.InputOutputFrequencyToUse = FrequencyToUse.Custom;
            settings.InputOutputCustomFrequencies.Add(1000);
            RunToEnd(inputOutput, inputOutput.StartCommand, () => inputOutput.IsRunning);
            Assert.Equal("Mine", DataSet(TestId.InputOutput).OfType<InputOutputCurveData>().Single().Conditions.HearingAidInfo.Name);
            hit.Deactivate();
        }
    }
}
