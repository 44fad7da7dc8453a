using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Cores.Core.Aud;
using Hardware.CommonHardware;
using Moq;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Modules.AudModule.Tests
{
    public class AblbTests : IDisposable
    {
        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<IAudCore>();
            CModeSwitch.Unplug("aud");
        }

        // A device whose storage holds the output map (TDH39 on AC1) and its calibration: the AUD
        // module is available on it, and the ABLB channels put out the tone on both ears at the
        // levels set over the transducer's reference levels, through a frequency step.
        [Fact]
        public unsafe void AblbChannelsPresentTheToneOnBothEarsOverTheMappedTransducersReference()
        {
            CModeSwitch.Plug("aud", new CModeSwitch.Device(4096));
            var device = new Mock<IRoutedHardwareDevice>();
            var hardware = new Mock<IHardware>();
            hardware.Setup(h => h.Device).Returns(device.Object);
            var storage = new AudiometerEpromStorage(hardware.Object, CModeSwitch.Create("aud", IntPtr.Zero, IntPtr.Zero), 0);
            var map = new TransducerOutputMap();
            map.OutputMap[OutputType.AC1] = new TransducerManager().CreateTransducer("TDH39", TransducerType.AC, TransducerSubType.SupraAural);
            storage.OutputMap = map;
            var calibration = new TransducerCalibration { TransducerId = "TDH39" };
            foreach (var frequency in new[] { 500, 1000, 2000 })
            {
                calibration.SetLevel(Earside.Left, SignalType.Tone, frequency, 0);
                calibration.SetLevel(Earside.Right, SignalType.Tone, frequency, 0);
            }
            Assert.True(calibration.Save(storage));

            // The device as the program meets it: its storage read afresh (which makes its
            // transducers in the program's transducer manager), its audiometer.
            storage = new AudiometerEpromStorage(hardware.Object, CModeSwitch.Create("aud", IntPtr.Zero, IntPtr.Zero), 0);
            Assert.True(storage.Load());
            device.Setup(d => d.GetInterface<IAudiometerCalibrationStorage>()).Returns(storage);
            device.Setup(d => d.Outputs).Returns(new List<OutputType> { OutputType.AC1 });
            device.Setup(d => d.GetMaxLevel(It.IsAny<OutputType>(), It.IsAny<SignalType>(), It.IsAny<int?>())).Returns(120.0);
            var audiometer = new Audiometer(hardware.Object, IntPtr.Zero);
            device.Setup(d => d.GetInterface<IAudiometer>()).Returns(audiometer);
            // The module hands the players to its player views before it activates the audiometer.
            Assert.NotNull(audiometer.WavePlayer);
            Assert.NotNull(audiometer.CdPlayer);

            var controller = new Mock<IModuleController>();
            var module = new AudModule(controller.Object);
            Assert.False(module.IsAvailable);
            controller.Setup(c => c.GetHardware(ModuleId.Aud)).Returns(hardware.Object);
            Assert.True(module.IsAvailable);

            // Past this point the module's view models need a WPF application: what the ABLB test
            // does on activation follows, with the outputs the module's outputs view model hands out.
            var core = SeldavexServiceProvider.Resolve<IAudCore>();
            core.Hardware = hardware.Object;
            var transducer = core.TransducerManager.GetTransducer(OutputType.AC1);
            Assert.Equal("TDH39", transducer.Id);
            var frequencies = transducer.Calibration.GetCalibratedFrequencies(Earside.Left, SignalType.Tone);
            audiometer.Activate();
            var left = audiometer.Channels[0];
            var right = audiometer.Channels[1];
            left.OutputChannel = new OutputChannel(OutputType.AC1, transducer, Earside.Left);
            right.OutputChannel = new OutputChannel(OutputType.AC1, transducer, Earside.Right);
            left.Frequency = right.Frequency = 1000;
            left.Level = 50;
            right.Level = 60;
            left.IsSignalPresented = true;
            right.IsSignalPresented = true;
            // TDH39 on its NBS 9-A coupler: 7 dB at 1 kHz, 9 dB at 2 kHz.
            device.Verify(d => d.SetLevel(OutputType.AC1Left, 57.0));
            device.Verify(d => d.SetLevel(OutputType.AC1Right, 67.0));

            left.Frequency = right.Frequency = frequencies.First(f => f > 1000);
            right.Level = 65;
            device.Verify(d => d.SetLevel(OutputType.AC1Left, 59.0));
            device.Verify(d => d.SetLevel(OutputType.AC1Right, 74.0));
        }
    }
}
