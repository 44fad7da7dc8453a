/*
 * Runs the common hardware layer against simulated mode-switch devices. Each test plugs a
 * `CModeSwitch.Device` under its own id with `CModeSwitch.Plug`, and `TestHardware`, `TestDevice`
 * or `CModeSwitch.Create` then reach that device through the same id. The tests cover the
 * signature bytes read as product info, calibrations written to and read back from the device's
 * EEPROM bytes, the Bluetooth status word and monitor, and HIT calibration values. The class is
 * `unsafe` because the mode switch is handled through `CModeSwitch*` pointers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;
using Xunit;

public unsafe class CommonHardwareTests
{
    [Fact]
    public void ProductInfoIsReadFromTheSignatureOfTheOpenedDevice()
    {
        // The serial is written into the signature from byte 26, and its first byte is set to the
        // product code that is read back below.
        var device = new CModeSwitch.Device(1024);
        device.Signature[0] = 0x21;
        Encoding.ASCII.GetBytes("AB1234").CopyTo(device.Signature, 26);
        CModeSwitch.Plug("info", device);
        var avant = new TestDevice(new TestHardware("info"));

        Assert.Equal("AB1234", avant.GetInterface<IProductInfo>().Serial);
        // The long serial is the serial with "AUD " before it.
        Assert.Equal("AUD AB1234", avant.LongSerial);
        Assert.Equal(0x21u, ((AvantDeviceData)avant.DeviceData).ProductCode);
        Assert.False(avant.IsOpen); // opened on demand only
    }

    [Fact]
    public void CalibrationsAreSavedToTheEepromAndLoadedBack()
    {
        // This device's EEPROM has 4096 bytes, so the saved calibration has room to land at the
        // offset damaged below.
        var device = new CModeSwitch.Device(4096);
        CModeSwitch.Plug("cal", device);
        // The storage reads and writes the plugged device through this raw mode-switch pointer,
        // and both storage objects share it.
        CModeSwitch* modeSwitch = CModeSwitch.Create("cal", IntPtr.Zero, IntPtr.Zero);
        var hardware = new TestHardware("cal");

        var storage = new AudiometerEpromStorage(hardware, modeSwitch, 0);
        // `Load` returns false on an EEPROM with nothing saved, so a true result later proves that
        // `Save` wrote something readable.
        Assert.False(storage.Load()); // blank
        storage.Add(new FakeCalibration { TransducerId = "DD45", Data = "1000:2.5" });
        Assert.True(storage.Save());

        // A second, fresh storage object is used so the result cannot come from the first object's
        // memory; it must come from the device bytes.
        var loaded = new AudiometerEpromStorage(hardware, modeSwitch, 0);
        Assert.True(loaded.Load());
        var calibration = (FakeCalibration)loaded.Calibrations.Single();
        Assert.Equal("DD45", calibration.TransducerId);
        Assert.Equal("1000:2.5", calibration.Data);

        // After one byte inside the saved area is flipped, a fresh storage must refuse to load, so
        // `Load` checks the data and does not accept whatever bytes are there.
        device.Eprom[72 + 512 + 20] ^= 0xFF; // damage the calibration data
        Assert.False(new AudiometerEpromStorage(hardware, modeSwitch, 0).Load());
    }

    [Fact]
    public void LegacyEepromKeepsItsDataAndStoresCalibrationsAtTheCoexistenceAddress()
    {
        var device = new CModeSwitch.Device(8192);
        // The legacy block is 100 bytes with the values 1 to 100, so any overwrite of it shows up
        // in the comparison after saving.
        byte[] legacy = Enumerable.Range(1, 100).Select(i => (byte)i).ToArray();
        uint crc;
        fixed (byte* p = legacy)
            crc = Toolset.CalcCRC32(p, legacy.Length, 0);
        // This builds the legacy layout in the EEPROM: the length at byte 0, its CRC-32 at byte 4,
        // and the data from byte 12.
        BitConverter.GetBytes(legacy.Length).CopyTo(device.Eprom, 0);
        BitConverter.GetBytes(crc).CopyTo(device.Eprom, 4);
        legacy.CopyTo(device.Eprom, 12);
        CModeSwitch.Plug("legacy", device);
        CModeSwitch* modeSwitch = CModeSwitch.Create("legacy", IntPtr.Zero, IntPtr.Zero);
        var hardware = new TestHardware("legacy");

        var storage = new LegacyAudiometerEpromStorage(hardware, modeSwitch, 0);
        // A valid legacy block alone does not count as a loadable calibration set, because nothing
        // is stored yet where this storage keeps its calibrations.
        Assert.False(storage.Load());
        storage.Add(new FakeCalibration { TransducerId = "B71", Data = "x" });
        Assert.True(storage.Save());

        // Saving left all 100 legacy bytes unchanged, and the new data starts at byte 6144 (8192 −
        // 2048), 2048 bytes from the end of this 8192-byte EEPROM.
        Assert.Equal(legacy, device.Eprom.Skip(12).Take(100));
        Assert.Equal((byte)'A', device.Eprom[8192 - 2048]);
        var loaded = new LegacyAudiometerEpromStorage(hardware, modeSwitch, 0);
        Assert.True(loaded.Load());
        Assert.Equal("B71", loaded.Calibrations.Single().TransducerId);
    }

    [Fact]
    public void BtStatusWordGivesConnectionAndTrustsTheBatteryAfterSevenSeconds()
    {
        var state = new BtDeviceState(0, 0);

        // The battery byte 0x5A would read as 90, but right after connecting it reads as −1.
        // `Update` returns true only when something changed, so the same word a second time
        // returns false.
        Assert.True(state.Update(0x5A08)); // bit 3 connected, battery 0x5A not trusted yet
        Assert.True(state.IsConnected);
        Assert.Equal(-1, state.Battery);
        Assert.False(state.Update(0x5A08));

        // This moves the connect time back by 8000 so that the trust delay has passed. The
        // unchanged word then counts as a change, because the battery now reads 90.
        state.ConnectTime -= 8000;
        Assert.True(state.Update(0x5A08));
        Assert.Equal(90, state.Battery);

        // Clearing bit 3 disconnects, and the battery goes back to −1 at once.
        Assert.True(state.Update(0x5A00));
        Assert.False(state.IsConnected);
        Assert.Equal(-1, state.Battery);
    }

    [Fact]
    public void StateMonitorReportsAConnectedModuleAndReadsItsSerial()
    {
        var device = new CModeSwitch.Device(1024);
        // The module sits at Bluetooth index 1, which is the index `TestMonitor` reports for every
        // side. Its status sets bit 3, and its page (0,0) holds a serial that ends in a zero byte.
        var module = new CModeSwitch.BtModule { Status = 0x0008 };
        module.Pages[(0, 0)] = Encoding.ASCII.GetBytes("PRB123\0");
        device.BtModules[1] = module;
        CModeSwitch.Plug("bt", device);
        var changes = new List<IBtStateMonitor.StateChange>();

        using (var monitor = new TestMonitor(new TestDevice(new TestHardware("bt"))))
        {
            monitor.StateChanged += (change, index, earside, m) => changes.Add(change);
            // Making the monitor active reads the module straight away. The events come in a fixed
            // order: connected first, then ready.
            monitor.IsActive = true;

            Assert.True(monitor.IsConnected(0));
            Assert.True(monitor.IsReady(0));
            // The serial comes back without its trailing zero byte.
            Assert.Equal("PRB123", monitor.GetSerial(0));
            Assert.Equal(new[] { IBtStateMonitor.StateChange.IsConnected, IBtStateMonitor.StateChange.IsReady }, changes.ToArray());

            module.Status = 0;
            // `Poll` runs one `Update` by hand. Once the status is 0, the monitor reports the
            // module as disconnected and has no serial for it.
            monitor.Poll();
            Assert.False(monitor.IsConnected(0));
            Assert.Null(monitor.GetSerial(0));
        }
    }

    [Fact]
    public void HitCalibrationKeepsOneSetOfValues_MicNamesFoldTogether_ExportedValuesComeBack()
    {
        // The signature from byte 26 gives the serial that `GetDeviceSerial` returns for the right
        // side.
        var device = new CModeSwitch.Device(1024);
        Encoding.ASCII.GetBytes("HB7").CopyTo(device.Signature, 26);
        CModeSwitch.Plug("hit", device);
        var hardware = new TestHardware("hit");
        // This constructor only wires itself into `hardware.Device`, which `HitCalibration` then
        // reaches through the hardware.
        new TestDevice(hardware);
        using (var calibration = new HitCalibration(hardware, 0, 0))
        {
            Assert.Equal("HB7", calibration.GetDeviceSerial(Earside.Right));
            // The HIT calibration keeps a single set of values: a value set for the right side as
            // MicL reads back for the left side as Mic.
            calibration.SetCalValue(Earside.Right, RemHitCalibrationType.MicL, 12.5);
            Assert.Equal(12.5, calibration.GetCalValue(Earside.Left, RemHitCalibrationType.Mic));

            var path = System.IO.Path.GetTempFileName();
            try
            {
                // Export, then overwrite with 3, then Import: getting 12.5 back shows that Import
                // replaces the current values with the file's values.
                calibration.Export(path);
                calibration.SetCalValue(Earside.Left, RemHitCalibrationType.Mic, 3);
                calibration.Import(path);
                Assert.Equal(12.5, calibration.GetCalValue(Earside.Right, RemHitCalibrationType.MicL));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }

    [Fact]
    public void HitToneSweepCalibrationCanBeSetToAnEmptySweep()
    {
        CModeSwitch.Plug("sweep", new CModeSwitch.Device(1024));
        var hardware = new TestHardware("sweep");
        new TestDevice(hardware);
        using (var calibration = new HitCalibration(hardware, 0, 0))
        {
            // An empty array is accepted as a sweep and reads back empty, not null.
            calibration.ToneSweepCalibration = new GainPoint[0];
            Assert.Empty(calibration.ToneSweepCalibration);
        }
    }

    /// <summary>
    /// This is the smallest `IHardware` that carries the id the tests plug devices under. It has no
    /// hardware id list.
    /// </summary>
    private class TestHardware : IHardware
    {
        public TestHardware(string id) { Id = id; }
        public string Id { get; }
        public string HardwareId => Id;
        public IList<string> HardwareIds => null;
        public IDictionary<string, string> Options { get; } = new Dictionary<string, string>();
        public IHardwareDevice Device { get; set; }
        public string Name => Id;
    }

    /// <summary>
    /// Every hardware-specific override here returns a neutral value or does nothing, so only the
    /// base class's signature, EEPROM and Bluetooth code runs. The constructor sets itself as the
    /// hardware's device before it creates the mode switch for the hardware's id.
    /// </summary>
    private class TestDevice : BtAvantHardwareDevice
    {
        public TestDevice(TestHardware hardware) : base(hardware, ProductType.AUD)
        {
            hardware.Device = this;
            m_modeSwitch = CreateModeSwitch(hardware.Id);
        }

        protected override CBtProductData* CreateBtProductData() => CBtProductData.Create(2);
        public override bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait) => false;
        public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency) => 0;
        public override bool GetInputGainRange(InputType inputType, ref double min, ref double max) => false;
        public override void SetLevel(OutputType outputType, double level) { }
        public override void SetRoutingValue(OutputType outputType, InputType inputType, double value) { }
        public override void ClearRoutingValues(OutputType outputType) { }
        public override void Apply() { }
    }

    /// <summary>
    /// The monitor has one Bluetooth input and output. Every side maps to index 1, which is where
    /// the test places its module.
    /// </summary>
    private class TestMonitor : BaseBtStateMonitor
    {
        public TestMonitor(IBtHardwareDevice device) : base(1, device) { }
        public override int BtIoNumber => 1;
        public override int GetBtIndex(Earside earside) => 1;
        public void Poll() => Update();

        /// <summary>
        /// The status and data addresses point at a register pair on index 1. The simulated module
        /// answers there with its status and pages.
        /// </summary>
        public override bool GetBtIoParams(int index, int* btIndex, byte* statusAddress, byte* address)
        {
            *btIndex = 1;
            *statusAddress = 0x20;
            *address = 0x21;
            return true;
        }
    }

    /// <summary>
    /// The fake calibration round-trips only its transducer id and data, as UTF-8 text joined by
    /// '|'. Every member that the storage tests do not use throws `NotSupportedException`, so any
    /// storage path that touches one of them fails the test.
    /// </summary>
    public class FakeCalibration : ITransducerCalibration
    {
        public string TransducerId { get; set; }
        public string Data;
        public byte[] ToBinary() => Encoding.UTF8.GetBytes(TransducerId + "|" + Data);
        public bool FromBinary(byte[] data)
        {
            string[] parts = Encoding.UTF8.GetString(data).Split('|');
            TransducerId = parts[0];
            Data = parts[1];
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public object Clone() => throw new NotSupportedException();
        public string Version { get; set; }
        public string HardwareId { get; set; }
        public string GetSerial(Earside earside) => throw new NotSupportedException();
        public void SetSerial(Earside earside, string serial) => throw new NotSupportedException();
        public string GetDeviceSerial(Earside earside) => throw new NotSupportedException();
        public void SetDeviceSerial(Earside earside, string serial) => throw new NotSupportedException();
        public DateTime GetTime(Earside earside) => throw new NotSupportedException();
        public DateTime GetTime() => throw new NotSupportedException();
        public void SetTime(Earside earside, DateTime calibrationTime) => throw new NotSupportedException();
        public AudStandard Standard { get; set; }
        public bool HasBeenWarned { get; set; }
        public bool HasBeenWarnedInSession => false;
        public DateTime? LastWarningTime => null;
        public bool IsCalibrated() => throw new NotSupportedException();
        public bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone) => throw new NotSupportedException();
        public bool IsCalibrated(Earside earside, SignalType signal, int frequency) => throw new NotSupportedException();
        public bool IsCalibrationValid(int calibrationPeriodInMonths, int gracePeriodInDays) => throw new NotSupportedException();
        public int? Impedance { get; set; }
        public string CouplerId { get; set; }
        public string NormCouplerId { get; set; }
        public IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false) => throw new NotSupportedException();
        public void SetEnvironment(Earside earside, IEnvironmentalConditions environment) => throw new NotSupportedException();
        public ICalibrationNotes CalibrationNotes { get; set; }
        public IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal) => throw new NotSupportedException();
        public double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true) => throw new NotSupportedException();
        public void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue) => throw new NotSupportedException();
        public double? TryGetLevel(Earside earside, SignalType signal, int frequency) => throw new NotSupportedException();
        public void Clear(Earside earside = Earside.Both, SignalType signal = SignalType.None) => throw new NotSupportedException();
        public void Trim(IList<int> allowedFrequencies, Earside earside = Earside.Both, SignalType signal = SignalType.None) => throw new NotSupportedException();
        public bool PrepareSave(IAudiometerCalibrationStorage storage) => throw new NotSupportedException();
        public bool Save(IAudiometerCalibrationStorage storage) => throw new NotSupportedException();
        public void Export(string path) => throw new NotSupportedException();
        public bool Import(string path) => throw new NotSupportedException();
        public bool Equals(ITransducerCalibration tc) => throw new NotSupportedException();
    }
}
