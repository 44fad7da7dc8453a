/*
 * Tests CalibrationSetupViewModel with a mocked settings manager and a mocked SPL meter manager
 * registered in the shared service provider. After the setup is shown, the meter choice's read
 * command copies the meter's name and serial into the calibration settings' equipment. Closing
 * with Cancel returns the operator name to its earlier value and empties the serial, yet still
 * saves the environment settings.
 */
using System;
using System.Collections.Generic;
using Common.Config.Suite;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Cores.AudCalibration.ViewModels;
using Hardware.SplMeters;
using Moq;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Cores.AudCalibration.Tests
{
    public class CalibrationSetupTests : IDisposable
    {
        /// <summary>
        /// The meter manager is registered globally; unregistering keeps it out of other tests.
        /// </summary>
        public void Dispose() => SeldavexServiceProvider.UnRegister<ISplMeterManager>();

        [Fact]
        public void The_setup_reads_the_meter_into_the_equipment_and_a_cancel_restores_the_settings()
        {
            var calibrationSettings = new CalibrationSettings { OperatorName = "A" };
            var environmentSettings = new EnvironmentSettings();
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.GetSetting<CalibrationSettings>()).Returns(calibrationSettings);
            settingsManager.Setup(s => s.GetSetting<EnvironmentSettings>()).Returns(environmentSettings);
            var information = new Mock<ISplMeterInformation>();
            information.SetupGet(i => i.Serial).Returns("42");
            var meter = new Mock<ISplMeter>();
            meter.SetupGet(m => m.Name).Returns("Meter");
            meter.SetupGet(m => m.Information).Returns(information.Object);
            var splSettings = new SplManagerSettings { SelectedSplMeterName = "Meter" };
            // The choice's meter list holds the single mocked meter, and the settings already
            // select it by name.
            var choice = new SplMeterViewModel(splSettings, new List<ISplMeter> { meter.Object }, () => meter.Object);
            var manager = new Mock<ISplMeterManager>();
            manager.SetupGet(m => m.SplMeter).Returns(meter.Object);
            manager.SetupGet(m => m.Settings).Returns(splSettings);
            manager.SetupGet(m => m.SplMeterViewModel).Returns(choice);
            SeldavexServiceProvider.Register<ISplMeterManager>(manager.Object);

            var setup = new CalibrationSetupViewModel(settingsManager.Object);
            // The read below and the operator edit both come after this point, and Cancel undoes
            // both.
            setup.IsShown = true;
            choice.ReadCommand.Execute(null);

            Assert.Equal("Meter", calibrationSettings.EquipmentSettings.Name);
            Assert.Equal("42", calibrationSettings.EquipmentSettings.Serial);
            Assert.Contains("Meter", choice.SplMeters);

            calibrationSettings.OperatorName = "B";
            // Cancel still saves the environment settings, with null as the second argument.
            setup.Close(ButtonType.Cancel);

            Assert.Equal("A", calibrationSettings.OperatorName);
            // Null and empty both pass: the serial read from the meter is gone.
            Assert.True(string.IsNullOrEmpty(calibrationSettings.EquipmentSettings.Serial));
            settingsManager.Verify(s => s.SaveSetting(environmentSettings, null));
        }
    }
}
