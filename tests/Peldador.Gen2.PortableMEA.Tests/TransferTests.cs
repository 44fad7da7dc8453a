/*
 * Tests the portable MEA transfer code against a fake of the device manager interface, which
 * returns objects of the USB library aliased as W. DataTransferManager reads an exam by patient
 * and exam id, scales admittances by the device's conversion factor and maps the parameters into
 * the suite's types. AsyncDataTransferManager gathers each patient with their exams and reports
 * progress, and PortableMEADevice reads device details on Connect and offers them as feature
 * interfaces. xUnit builds a new test class instance for each test, so each test gets its own
 * FakeDevice, and changes such as Result don't carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA;
using Peldador.Gen2.PortableMEA.Devices;
using Peldador.Gen2.PortableMEA.DTO;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.FeatureManagers;
using Peldador.Gen2.PortableMEA.Interfaces;
using Xunit;
using W = WelvoVex;

/// <summary>
/// A portable MEA as the USB library presents it: it answers with the library's own exam and
/// patient objects, and every call succeeds unless Result says otherwise.
/// </summary>
internal class FakeDevice : IPortableMEADeviceManager
{
    private const W.ERROR_MSG OK = W.ERROR_MSG.NO_ERRORS;
    /// <summary>
    /// Only the patient id list and the two exam reads return Result; every other call always
    /// returns success.
    /// </summary>
    public W.ERROR_MSG Result = OK;
    /// <summary>
    /// The exam objects are handed out as they are, so a test adds traces to them before the
    /// transfer runs.
    /// </summary>
    public W.TympanometryExam Tymp = new W.TympanometryExam { DateTime = new DateTime(2024, 3, 15) };
    public W.ReflexExam Reflex = new W.ReflexExam();
    /// <summary>
    /// Three exams of one patient: a tympanometry exam already marked transferred, a reflex exam,
    /// and one of unknown type.
    /// </summary>
    public W.ExamMetadataList Exams = new W.ExamMetadataList {
        new W.ExamMetadata { Id = 1, Type = W.ExamType.TYMP, TransferredFlag = true },
        new W.ExamMetadata { Id = 2, Type = W.ExamType.REFLEX },
        new W.ExamMetadata { Id = 3, Type = W.ExamType.UNKNOWN } };

    public bool IsDocked => false;
    public event EventHandler TimpaniDocked { add { } remove { } }
    public event EventHandler TimpaniUndocked { add { } remove { } }
    public W.ERROR_MSG ConnectTo(int index) => OK;
    public W.ERROR_MSG GetUSBDeviceList(ref List<W.USBDevice> list) { list = new List<W.USBDevice> { new W.USBDevice("TIMPANI", "IM1PA00001234", false) }; return OK; }
    /// <summary>
    /// The third comma-separated field, 3, is read as the firmware customization.
    /// </summary>
    public W.ERROR_MSG USB_GetFirmwareRevision(ref string fwrev) { fwrev = "01.05,150324,3"; return OK; }
    /// <summary>
    /// A factor of 2000 doubles each raw admittance, so 900 becomes 1800 and 700 becomes 1400.
    /// </summary>
    public W.ERROR_MSG GetAdmittanceConversionFactor(short frequency, out short factor) { factor = 2000; return OK; }
    public W.ERROR_MSG USB_GetCalibrationdate(ref string date) { date = "15032024"; return OK; }
    public W.ERROR_MSG USB_CalibrationExpiryDate(bool mode, ref byte months) { months = 12; return OK; }
    public W.ERROR_MSG GetBatteryStatus(byte index, out bool charging, out short level) { charging = true; level = 80; return OK; }
    public W.ERROR_MSG GetPatientIdList(out int[] ids) { ids = new[] { 5 }; return Result; }
    public W.ERROR_MSG GetPatientInfo(int id, out W.PatientData patient) { patient = new W.PatientData { FirstName = "Ann", Gender = W.Gender.F }; return OK; }
    public W.ERROR_MSG GetExamMetadataForPatient(int id, out W.ExamMetadataList exams) { exams = Exams; return OK; }
    public W.ERROR_MSG GetCRCForPatient(int id, out uint crc) { crc = 0xBEEF; return OK; }
    public W.ERROR_MSG DisconnectCurrent() => OK;
    public W.ERROR_MSG SetTransferMode(bool onOff) => OK;
    public W.ERROR_MSG USB_GetHardwareRevision(ref W.BOARDMODEL model, ref byte hwrev, ref byte btrev) { hwrev = 4; return OK; }
    /// <summary>
    /// Bootloader revision "1.02" gives the minor version "02".
    /// </summary>
    public W.ERROR_MSG USB_GetDfuRevision(out string bootrev) { bootrev = "1.02"; return OK; }
    public W.ERROR_MSG USB_GetTimpaniDockingFirmwareRevisionAndDate(ref string fwrev) => OK;
    public W.ERROR_MSG USB_GetTimpaniDockingHardwareRevision(ref W.BOARDMODEL model, ref byte hwrev) => OK;
    public W.ERROR_MSG USB_GetTimpaniDockingBootloaderRevsion(out string bootrev) { bootrev = string.Empty; return OK; }
    public W.ERROR_MSG USB_GetSerialNumber(ref string serial) { serial = "IM1PA00001234"; return OK; }
    public W.ERROR_MSG DeletePatient(int id) => OK;
    public W.ERROR_MSG DeletePatientExam(int id, int examId) => OK;
    public W.ERROR_MSG GetCurrentSessionId(out int sessionId) { sessionId = 5; return OK; }
    public W.ERROR_MSG MarkExamAsTransferred(int id, int examId) => OK;
    public W.ERROR_MSG USB_UnlockDevice(string pin) => OK;
    public W.ERROR_MSG GetTympanometryExam(int id, int examId, out W.TympanometryExam tymp) { tymp = Tymp; return Result; }
    public W.ERROR_MSG GetReflexExam(int id, int examId, out W.ReflexExam reflex) { reflex = Reflex; return Result; }
    public W.ERROR_MSG GetTympanometryNormalityRange(out W.TympanometryNormalityRange ranges) { ranges = new W.TympanometryNormalityRange(50, -150, 1500, 300); return OK; }
    public W.ERROR_MSG GetTympanometryShowPassFailSetting(out bool showPeak) { showPeak = true; return OK; }
    public W.ERROR_MSG GetPortableMEAApiVersion(out int apiVersion) { apiVersion = 7; return OK; }
}

public class TransferTests
{
    private readonly FakeDevice m_device = new FakeDevice();

    /// <summary>
    /// A manager is built on each call, and the conversion factors come from the same fake.
    /// </summary>
    private DataTransferManager DataTransfer() => new DataTransferManager(m_device, new AdmittanceConversionFactorsDTO(m_device));

    [Fact]
    public void TympanometryExamIsTransferredWithConvertedAdmittancesAndRanges()
    {
        var trace = new W.TympanometryTrace { Parameters = new W.TympanometryTraceParameters {
            Side = W.SIDE.Right, ProbeFrequency = 226, ECV = 900, AdmittancePeak = 1500, PeakUnderMinBound = true, PressurePeak = -50, TW = 120 } };
        trace.Points.Add(new W.TympanometryPoint { Pressure = -200, AdmittanceModule = 700 });
        m_device.Tymp.Traces.Add(trace);

        // Patient 5 and exam 1, which is the tympanometry exam in the fake's list.
        var exam = DataTransfer().TransferTympanometryExam(5, 1);

        Assert.Equal(new DateTime(2024, 3, 15), exam.ExamDate);
        var p = exam.Traces.Single().Parameters;
        Assert.Equal(Side.Right, p.Side);
        Assert.Equal(226, p.ProbeFrequency);
        Assert.Equal(1800, p.ECV.Value);    // factor 2000 thousandths
        Assert.True(p.ECV.IsValid);
        Assert.Equal(3000, p.AdmittancePeak.Value);
        // PeakUnderMinBound set on the device is read as a peak below range, while the value is
        // still converted: 1500 doubles to 3000.
        Assert.Equal(Range.BelowRange, p.AdmittancePeak.Range);
        Assert.Equal(-50, p.PressurePeak.Value);
        Assert.False(p.PressurePeak.IsValid);
        Assert.Equal(120, p.TympanometryWidth.Value);
        var point = exam.Traces.Single().Points.Single();
        Assert.Equal(-200, point.Pressure);
        Assert.Equal(1400, point.AdmittanceModule);
    }

    [Fact]
    public void ReflexExamIsTransferredWithConvertedAdmittances()
    {
        var trace = new W.ReflexTrace { Parameters = new W.ReflexTraceParameters {
            Side = W.SIDE.Left, ProbeFrequency = 226, StimulusFrequency = 1000, StimulusIntensity = 95, ReflexFound = true, Delay = 20, SamplingStep = 10 } };
        trace.Points.Add(new W.ReflexPoint { AdmittanceModule = 300 });
        trace.Points.Add(new W.ReflexPoint { AdmittanceModule = 350 });
        m_device.Reflex.Traces.Add(trace);

        var p = DataTransfer().TransferAcousticReflexExam(5, 2).Traces.Single();

        Assert.Equal(Side.Left, p.Parameters.Side);
        Assert.Equal(new[] { 1000, 95, 20, 10 }, new[] { p.Parameters.StimulusFrequency, p.Parameters.StimulusIntensity, p.Parameters.Delay, p.Parameters.SamplingStep });
        Assert.True(p.Parameters.ReflexFound);
        // Reflex points are doubled too, so 300 and 350 become 600 and 700.
        Assert.Equal(new[] { 600.0, 700.0 }, p.Points.Select(x => x.AdmittanceModule));
    }

    [Fact]
    public void LockedOrFailingDeviceRefusesTransfer()
    {
        // LOCKED becomes a locked-device exception; another error becomes a communication
        // exception that carries the error's name.
        m_device.Result = W.ERROR_MSG.LOCKED;
        Assert.Throws<PortableMEADeviceLockedException>(() => DataTransfer().TransferTympanometryExam(5, 1));
        m_device.Result = W.ERROR_MSG.GENERIC_ERROR;
        var e = Assert.Throws<PortableMEACommunicationException>(() => DataTransfer().TransferAcousticReflexExam(5, 2));
        Assert.Equal("GENERIC_ERROR", e.ErrorCode);
    }

    [Fact]
    public void ExamInfoMapsDeviceExamTypesAndSkipsUnknown()
    {
        var exams = DataTransfer().GetExamInfoForPatient(5);

        // Exam 3 has the UNKNOWN type and is left out, and the remaining exams keep their order.
        Assert.Equal(new[] { ExamType.Tympanometry, ExamType.Reflex }, exams.Select(x => x.Type).ToArray());
        Assert.True(exams[0].Transferred);
    }

    [Fact]
    public void AsyncTransferGathersPatientsWithTheirExams()
    {
        var progress = new List<double?>();
        // Result blocks until the task completes, and SyncProgress records every report made along
        // the way.
        var patients = new AsyncDataTransferManager(m_device, new AdmittanceConversionFactorsDTO(m_device))
            .GetDevicePatientsAsync(new SyncProgress(progress)).Result;

        var patient = Assert.IsType<FullPatientInfo>(patients.Single());
        Assert.Equal(5, patient.Id);
        Assert.Equal(Gender.Female, patient.Gender);
        // Gender F maps to Female, and the CRC is the value the fake reports for the patient.
        Assert.Equal(0xBEEFu, patient.Crc);
        Assert.NotNull(patient.TympanometryExam);
        Assert.NotNull(patient.ReflexExam);
        Assert.Equal(100, progress.Last());
    }

    [Fact]
    public void ConnectPublishesFeaturesReadFromTheDevice()
    {
        using (var device = new PortableMEADevice(m_device, DeviceModelCode.IM1PA, "IM1PA00001234"))
        {
            // Connect queries the fake for device data before any feature is published.
            device.Connect();

            Assert.True(device.IsConnected);
            Assert.Equal(6, device.SupportedFeatures.Count);
            var info = device.GetFeatureInterface<IDeviceInfo>();
            Assert.Equal(DeviceModelCode.IM1PA, info.ModelCode);
            Assert.Equal(3, info.FirmwareVersion.Customization);
            Assert.Equal("02", info.BootloaderVersion.Minor);
            Assert.Equal(80, device.GetFeatureInterface<IBatteryInfo>().BatteryStatus.ChargeLevel);
            Assert.False(device.GetFeatureInterface<IDeviceLock>().IsDeviceLocked);

            device.Disconnect();
            // Disconnect withdraws every feature the device had published.
            Assert.Empty(device.SupportedFeatures);
        }
    }

    /// <summary>
    /// Adds each report at once under a lock, so values reported from more than one thread all land
    /// in the list in the order they arrive.
    /// </summary>
    private class SyncProgress : IProgress<double?>
    {
        private readonly List<double?> m_values;
        public SyncProgress(List<double?> values) { m_values = values; }
        public void Report(double? value) { lock (m_values) m_values.Add(value); }
    }
}
