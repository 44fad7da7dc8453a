/*
 * Runs CalibrationViewModel against a ONE device opened through a CModeSwitch device plugged under
 * the hardware's name. The Aud core is registered and given that hardware. The output map holds an
 * air transducer on AC1 and a bone transducer on BC, and the wizard is built for the bone one
 * while the channel points at AC1 left. Stepping to a signal reroutes the channel to BC and
 * presents the tone. OK stops the tone and stores the level in the device, where a fresh Load
 * finds it.
 */
using System;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Cores.AudCalibration.ViewModels;
using Cores.Core.Aud;
using Hardware.ONEHardware;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
using Xunit;

namespace Cores.AudCalibration.Tests
{
    public class CalibrationWizardTests : IDisposable
    {
        private readonly OneHardware m_hardware = new OneHardware("cal-one");

        /// <summary>
        /// Undoes the setup: the device, the registered core and the switch plugged as cal-one.
        /// </summary>
        public void Dispose()
        {
            ((ONE)m_hardware.Device).Dispose();
            SeldavexServiceProvider.UnRegister<IAudCore>();
            CModeSwitch.Unplug("cal-one");
        }

        // The bone conductor of a ONE's output map is calibrated on both ears of its output, whatever
        // the audiometer's channel was routed to; the level set goes into the device on OK.
        [Fact]
        public void The_wizard_presents_each_ear_of_the_transducers_outputs_and_saves_its_level_in_the_device_on_OK()
        {
            // Plugged under the same name the hardware was created with, before the device is
            // opened.
            CModeSwitch.Plug("cal-one", new CModeSwitch.Device(4096));
            var one = (ONE)m_hardware.Device;
            Assert.True(one.Open(false));
            var core = Cores.Core.Aud.AudCore.Register();
            core.Hardware = m_hardware;
            var storage = one.GetInterface<IAudiometerCalibrationStorage>();
            var map = new TransducerOutputMap();
            map.OutputMap[OutputType.AC1] = core.TransducerManager.CreateTransducer("TDH39", TransducerType.AC, TransducerSubType.SupraAural);
            var bone = map.OutputMap[OutputType.BC] = core.TransducerManager.CreateTransducer("BC71", TransducerType.Bone, TransducerSubType.Undefined);
            storage.OutputMap = map;
            var audiometer = one.GetInterface<IAudiometer>();
            audiometer.Activate();
            var channel = audiometer.Channels[0];
            // The channel starts on AC1 left, so the assertions below show that the wizard itself
            // moves it to the bone output.
            channel.OutputChannel = new OutputChannel(OutputType.AC1, map.OutputMap[OutputType.AC1], Earside.Left);

            var wizard = new CalibrationViewModel(m_hardware, bone,
                new CalibrationSettings { PreferredToneSignal = SignalType.Tone, PreferredMode = CalibrationMode.Direct });
            // Distinct reduces the signals to output-and-ear pairs: only BC, on both ears,
            // although the channel was routed to one ear of AC1.
            Assert.Equal(new[] { (OutputType.BC, Earside.Left), (OutputType.BC, Earside.Right) },
                wizard.Signals.Select(s => (s.Output.OutputType, s.Earside)).Distinct());
            wizard.IsShown = true;
            wizard.IsCalibrating = true;
            // With calibration on, stepping forward presents the selected signal: 500 Hz on BC,
            // left ear, as checked below.
            wizard.SelectNextSignal(1);
            wizard.ActiveSignalCalibrationLevel = 1.5;

            Assert.Equal(500, channel.Frequency);
            Assert.Equal(new OutputChannel(OutputType.BC, bone, Earside.Left), channel.OutputChannel);
            Assert.True(channel.IsSignalPresented);

            wizard.Close(ButtonType.OK);

            Assert.False(channel.IsSignalPresented);
            // Load reads the calibrations back from the device, so OK must have written the 1.5
            // there; GetLevel is asked for the left ear, tone, 500 Hz.
            Assert.True(storage.Load());
            Assert.Equal(1.5, storage.Calibrations.Single(c => c.TransducerId == "BC71").GetLevel(Earside.Left, SignalType.Tone, 500, false));
        }
    }
}
