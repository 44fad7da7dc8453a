using System;
using System.Collections.Generic;
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCalibration.ViewModels;
using Cores.Core.Aud;
using Moq;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Cores.AudCalibration.Tests
{
    public class CalibrationWizardTests : IDisposable
    {
        public void Dispose() => SeldavexServiceProvider.UnRegister<IAudCore>();

        [Fact]
        public void The_wizard_presents_the_chosen_signal_and_saves_its_level_in_the_device_on_OK()
        {
            var core = SeldavexServiceProvider.Register<IAudCore>(new Cores.Core.Aud.AudCore());
            var transducer = core.TransducerManager.CreateTransducer("TDH39", TransducerType.AC, TransducerSubType.SupraAural);
            var outputs = new List<IOutputChannel>();
            foreach (var earside in new[] { Earside.Left, Earside.Right })
            {
                var output = new Mock<IOutputChannel>();
                output.SetupGet(o => o.Earside).Returns(earside);
                output.SetupGet(o => o.Transducer).Returns(transducer);
                outputs.Add(output.Object);
            }
            var channel = new Mock<ISignalChannel>();
            channel.SetupAllProperties();
            channel.SetupGet(c => c.OutputChannels).Returns(outputs);
            var audiometer = new Mock<IAudiometer>();
            audiometer.SetupGet(a => a.Channels).Returns(new List<ISignalChannel> { channel.Object });
            var storage = new Mock<IAudiometerCalibrationStorage>();
            storage.Setup(s => s.Save()).Returns(true);
            var device = new Mock<IHardwareDevice>();
            device.Setup(d => d.GetInterface<IAudiometer>()).Returns(audiometer.Object);
            device.Setup(d => d.GetInterface<IAudiometerCalibrationStorage>()).Returns(storage.Object);
            var hardware = new Mock<IHardware>();
            hardware.SetupGet(h => h.Device).Returns(device.Object);
            core.Hardware = hardware.Object;
            Assert.Equal(new[] { transducer }, new TransducerSelectViewModel(hardware.Object, null, null).Transducers);

            var wizard = new CalibrationViewModel(hardware.Object, transducer,
                new CalibrationSettings { PreferredToneSignal = SignalType.Tone, PreferredMode = CalibrationMode.Direct });
            wizard.IsShown = true;
            wizard.IsCalibrating = true;
            wizard.SelectNextSignal(1);
            wizard.ActiveSignalCalibrationLevel = 1.5;

            Assert.Equal(250, channel.Object.Frequency);
            Assert.Same(outputs[0], channel.Object.OutputChannel);
            Assert.True(channel.Object.IsSignalPresented);

            wizard.Close(ButtonType.OK);

            Assert.False(channel.Object.IsSignalPresented);
            storage.Verify(s => s.Add(It.Is<ITransducerCalibration>(c =>
                c.TransducerId == "TDH39" && c.GetLevel(Earside.Left, SignalType.Tone, 250, false) == 1.5)));
            storage.Verify(s => s.Save());
        }
    }
}
