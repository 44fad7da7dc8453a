using WelvoVex;
using System;
using System.Collections.Generic;

namespace Peldador.Gen2.PortableMEA.Interfaces
{
    /// <summary>
    /// Internal contract for talking to a docked device over USB. Every call reports its outcome
    /// through the returned ERROR_MSG instead of throwing, and results come back through ref or out
    /// parameters. An out parameter is always assigned when the method returns normally, even if
    /// the returned code signals failure. Check the code before trusting any value it hands back.
    /// Ref parameters must be initialised by the caller before the call, and the method may read or
    /// overwrite them. Some members pair two parameters, such as a charging flag with a charge
    /// level, or a hardware revision with a bootloader revision. Those values only make sense
    /// together and should be read from the same call. The Timpani docked and undocked events are
    /// the signals for the IsDocked state changing.
    /// </summary>
    interface IPortableMEADeviceManager
    {
        #region Properties

        /// <summary>
        /// Checks whether Timpani is Plugged into PC or not
        /// </summary>
        bool IsDocked { get; }

        #endregion

        #region Events

        /// <summary>
        /// Timpani Docked into PC.
        /// </summary>
        event EventHandler TimpaniDocked;

        /// <summary>
        /// Timpani UnDocked from PC.
        /// </summary>
        event EventHandler TimpaniUndocked;

        #endregion

        #region Methods

        /// <summary>
        /// Connects to Inested Timpani
        /// </summary>
        ERROR_MSG ConnectTo(int index);

        /// <summary>
        /// Lists the USB devices available for connection. The list is passed by ref, so the method
        /// may replace the caller's list reference rather than filling it. Read the result from the
        /// variable after the call instead of holding an earlier reference to the list. Use the
        /// same variable that was passed in, and keep any error code in mind before reading it.
        /// </summary>
        ERROR_MSG GetUSBDeviceList(ref List<USBDevice> lstUSBDevices);

        /// <summary>
        /// Gets Timpani firmware Revision
        /// </summary>
        ERROR_MSG USB_GetFirmwareRevision(ref string fwrev);

        /// <summary>
        /// Gets TympaniFirmware Conversion Factor
        /// </summary>
        ERROR_MSG GetAdmittanceConversionFactor(short frequency, out short conversionFactor);

        /// <summary>
        /// Gets calibration date of Timpani
        /// </summary>
        ERROR_MSG USB_GetCalibrationdate(ref string calibdate);

        /// <summary>
        /// To get calibration expiry date of Timpani
        /// </summary>
        ERROR_MSG USB_CalibrationExpiryDate(bool mode, ref byte months);

        /// <summary>
        /// Gets Batery Status
        /// </summary>
        ERROR_MSG GetBatteryStatus(byte batteryIndex, out bool charging, out short chargeLevel);

        /// <summary>
        /// Returnes all patients of Timpani
        /// </summary>
        ERROR_MSG GetPatientIdList(out int[] patientIds);

        /// <summary>
        /// Gets the specific Patient Information from Timpani
        /// </summary>
        ERROR_MSG GetPatientInfo(int patientId, out PatientData pat);

        /// <summary>
        /// Gets a specific Patient meta data of exams
        /// </summary>
        ERROR_MSG GetExamMetadataForPatient(int patientId, out ExamMetadataList el);

        /// <summary>
        /// Get Cyclic redundancy check of a specific Patient
        /// </summary>
        ERROR_MSG GetCRCForPatient(int patientId, out uint crc);

        /// <summary>
        /// Disconencts the USB Connection
        /// </summary>
        ERROR_MSG DisconnectCurrent();

        /// <summary>
        /// Sets the Transfer Mode of USB connection
        /// </summary>
        ERROR_MSG SetTransferMode(bool onOff);

        /// <summary>
        /// Gets the hardware revision of Timpani
        /// </summary>
        ERROR_MSG USB_GetHardwareRevision(ref BOARDMODEL model, ref byte hwrev, ref byte btrev);

        /// <summary>
        /// Get the DFU (Device Firmware Upgrade) Revision of Timpani
        /// </summary>
        ERROR_MSG USB_GetDfuRevision(out string bootrev);

        /// <summary>
        /// Gets the firmware Revision and manufacturer date of Timpani
        /// </summary>
        ERROR_MSG USB_GetTimpaniDockingFirmwareRevisionAndDate(ref string fwrev);

        /// <summary>
        /// Gets the hardware revision of Timpani
        /// </summary>
        ERROR_MSG USB_GetTimpaniDockingHardwareRevision(ref BOARDMODEL model, ref byte hwrev);

        /// <summary>
        /// Gets Timpani bootloader Revsion
        /// </summary>
        ERROR_MSG USB_GetTimpaniDockingBootloaderRevsion(out string bootrev);

        /// <summary>
        /// Gets the Timpani Serial Number
        /// </summary>
        ERROR_MSG USB_GetSerialNumber(ref string serialNumber);

        /// <summary>
        /// Delete Patient from Timpani
        /// </summary>
        ERROR_MSG DeletePatient(int patientId);

        /// <summary>
        /// Delte a specific exam from Timpani
        /// </summary>
        ERROR_MSG DeletePatientExam(int patientId, int examId);

        /// <summary>
        /// Get Timpani Current Session ID
        /// </summary>
        ERROR_MSG GetCurrentSessionId(out int sessionId);

        /// <summary>
        /// Marks an exam as Transferred
        /// </summary>
        ERROR_MSG MarkExamAsTransferred(int patientId, int examId);

        /// <summary>
        /// Unlocks the USB Device
        /// </summary>
        ERROR_MSG USB_UnlockDevice(string pin);

        /// <summary>
        /// Gets the Tympanometry exam of a specific exam
        /// </summary>
        ERROR_MSG GetTympanometryExam(int patientId, int examId, out TympanometryExam tymp);

        /// <summary>
        /// Gets the reflex exam of a specific exam
        /// </summary>
        ERROR_MSG GetReflexExam(int patientId, int examId, out ReflexExam reflex);

        /// <summary>
        /// Gets the Tympanometry Normality ranges
        /// </summary>
        ERROR_MSG GetTympanometryNormalityRange(out TympanometryNormalityRange ranges);

        /// <summary>
        /// Gets the Tympanometry show evaluation setting
        /// </summary>
        ERROR_MSG GetTympanometryShowPassFailSetting(out bool showPeak);

        /// <summary>
        /// Gets the API Version of Timpani
        /// </summary>
        ERROR_MSG GetPortableMEAApiVersion(out int apiVersion);

        #endregion
    }
}
