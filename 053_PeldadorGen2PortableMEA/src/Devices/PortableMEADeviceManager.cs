/*
 * Wraps one library DeviceManager for the rest of the PortableMEA code. At construction it
 * subscribes to the library's docking events and reads the initial docking status, then keeps
 * IsDocked in step with those events. Nearly every method is a one-line pass-through, so callers
 * must check the returned ERROR_MSG themselves. GetPortableMEAApiVersion is the only forwarding
 * method with logic of its own, turning the docking protocol revision into an integer. Disposing
 * this wrapper disposes the wrapped DeviceManager, so this class owns the object given to its
 * constructor from then on.
 */
using WelvoVex;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Collections.Generic;

namespace Peldador.Gen2.PortableMEA.Devices
{
    /// <summary>
    /// Forwards each call to the WelvoVex DeviceManager and returns its ERROR_MSG unchanged.
    /// Some members are renamed on the way through. It also mirrors the docking state reported by
    /// the library's events.
    /// </summary>
    internal class PortableMEADeviceManager : IPortableMEADeviceManager, IDisposable
    {
        /// <summary>
        /// The library object that every call goes to; Dispose below disposes it.
        /// </summary>
        private DeviceManager m_deviceManager;
        
        private bool m_disposedValue;
        /// <summary>
        /// Taken from the library's docking status in the constructor; after that, only the two
        /// docking event handlers change it.
        /// </summary>
        private bool m_isDocked;

        public bool IsDocked
        {
            get { return m_isDocked; }
        }

        public event EventHandler TimpaniDockingStatusChanged;

        public event EventHandler TimpaniDocked;

        public event EventHandler TimpaniUndocked;

        /// <summary>
        /// Handlers are attached before the initial status is read. There is no null check, so a
        /// null deviceManager fails at the first subscription with NullReferenceException.
        /// </summary>
        internal PortableMEADeviceManager(DeviceManager deviceManager)
        {
            m_deviceManager = deviceManager;
            m_deviceManager.TimpaniDocked += M_deviceManager_TimpaniDocked;
            m_deviceManager.TimpaniUndocked += M_deviceManager_TimpaniUndocked;
            m_isDocked = m_deviceManager.TimpaniDockingStatus.TimpaniPresent;
        }
        /// <summary>
        /// The field is updated before the event is raised, so a subscriber that reads IsDocked
        /// inside its handler already sees the new state. The sender is replaced with this wrapper,
        /// and the event args pass through unchanged.
        /// </summary>
        private void M_deviceManager_TimpaniUndocked(object sender, EventArgs e)
        {
            m_isDocked = false;
            TimpaniUndocked?.Invoke(this, e);
        }

        /// <summary>
        /// Same order as the undock handler: state first, then the event.
        /// </summary>
        private void M_deviceManager_TimpaniDocked(object sender, EventArgs e)
        {
            m_isDocked = true;
            TimpaniDocked?.Invoke(this, e);
        }

        /// <summary>
        /// The index is a position in the list last returned by GetUSBDeviceList, which is how
        /// PortableMEADevice.Connect picks it.
        /// </summary>
        public ERROR_MSG ConnectTo(int index)
        {
            return m_deviceManager.ConnectTo(index);
        }

        public ERROR_MSG GetUSBDeviceList(ref List<USBDevice> lstUSBDevices)
        {
            return m_deviceManager.GetUSBDeviceList(ref lstUSBDevices);
        }

        public ERROR_MSG USB_GetFirmwareRevision(ref string fwrev)
        {
            return m_deviceManager.USB_GetFirmwareRevision(ref fwrev);
        }

        public ERROR_MSG GetAdmittanceConversionFactor(short frequency, out short conversionFactor)
        {
            return m_deviceManager.GetAdmittanceConversionFactor(frequency, out conversionFactor);
        }

        public ERROR_MSG USB_GetCalibrationdate(ref string calibdate)
        {
            return m_deviceManager.USB_GetCalibrationdate(ref calibdate);
        }

        public ERROR_MSG USB_CalibrationExpiryDate(bool mode, ref byte months)
        {
            return m_deviceManager.USB_CalibrationExpiryDate(mode, ref months);
        }

        public ERROR_MSG GetBatteryStatus(byte batteryIndex, out bool charging, out short chargeLevel)
        {
            return m_deviceManager.GetBatteryStatus(batteryIndex, out charging, out chargeLevel);
        }

        public ERROR_MSG GetPatientIdList(out int[] patientIds)
        {
            return m_deviceManager.GetPatientIdList(out patientIds);
        }

        /// <summary>
        /// Renamed on the way through: forwards to the library's GetPatientData.
        /// </summary>
        public ERROR_MSG GetPatientInfo(int patientId, out PatientData pat)
        {
            return m_deviceManager.GetPatientData(patientId, out pat);
        }

        public ERROR_MSG GetExamMetadataForPatient(int patientId, out ExamMetadataList el)
        {
            return m_deviceManager.GetExamMetadataForPatient(patientId, out el);
        }
        public ERROR_MSG GetCRCForPatient(int patientId, out uint crc)
        {
            return m_deviceManager.GetCRCForPatient(patientId, out crc);
        }

        public ERROR_MSG DisconnectCurrent()
        {
            return m_deviceManager.DisconnectCurrent();
        }

        public ERROR_MSG SetTransferMode(bool onOff)
        {
            return m_deviceManager.SetTransferMode(onOff);
        }

        public ERROR_MSG USB_GetHardwareRevision(ref BOARDMODEL model, ref byte hwrev, ref byte btrev)
        {
            return m_deviceManager.USB_GetHardwareRevision(ref model, ref hwrev, ref btrev);
        }

        public ERROR_MSG USB_GetDfuRevision(out string bootrev)
        {
            return m_deviceManager.USB_GetDfuRevision(out bootrev);
        }

        public ERROR_MSG USB_GetTimpaniDockingFirmwareRevisionAndDate(ref string fwrev)
        {
            return m_deviceManager.USB_GetTimpaniDockingFirmwareRevisionAndDate(ref fwrev);
        }

        public ERROR_MSG USB_GetTimpaniDockingHardwareRevision(ref BOARDMODEL model, ref byte hwrev)
        {
            return m_deviceManager.USB_GetTimpaniDockingHardwareRevision(ref model, ref hwrev);
        }

        public ERROR_MSG USB_GetTimpaniDockingBootloaderRevsion(out string bootrev)
        {
            return m_deviceManager.USB_GetTimpaniDockingBootloaderRevsion(out bootrev);
        }

        public ERROR_MSG USB_GetSerialNumber(ref string serialNumber)
        {
            return m_deviceManager.USB_GetSerialNumber(ref serialNumber);
        }

        public ERROR_MSG DeletePatient(int patientId)
        {
            return m_deviceManager.DeletePatient(patientId);
        }

        /// <summary>
        /// Renamed on the way through: forwards to DeleteExam with the same patient and exam ids.
        /// </summary>
        public ERROR_MSG DeletePatientExam(int patientId, int examId)
        {
            return m_deviceManager.DeleteExam(patientId, examId);
        }

        public ERROR_MSG GetCurrentSessionId(out int sessionId)
        {
            return m_deviceManager.GetCurrentSessionId(out sessionId);
        }

        /// <summary>
        /// Always passes true, so this wrapper can set the transferred flag but never clear it.
        /// </summary>
        public ERROR_MSG MarkExamAsTransferred(int patientId, int examId)
        {
            return m_deviceManager.SetTransferredFlagForExam(patientId, examId, true);
        }

        public ERROR_MSG USB_UnlockDevice(string pin)
        {
            return m_deviceManager.USB_UnlockDevice(pin);
        }

        public ERROR_MSG GetTympanometryExam(int patientId, int examId, out TympanometryExam tymp)
        {
            return m_deviceManager.GetTympanometryExam(patientId, examId, out tymp);
        }

        public ERROR_MSG GetReflexExam(int patientId, int examId, out ReflexExam reflex)
        {
            return m_deviceManager.GetReflexExam(patientId, examId, out reflex);
        }

        /// <summary>
        /// Forwards to the library's EL030-specific normality range call under a generic name.
        /// </summary>
        public ERROR_MSG GetTympanometryNormalityRange(out TympanometryNormalityRange ranges)
        {
            return m_deviceManager.USB_GetEL030NormalityRange(out ranges);
        }

        /// <summary>
        /// Forwards to the EL030 pass/fail setting call; the out parameter named showPeak receives
        /// whatever that call reports.
        /// </summary>
        public ERROR_MSG GetTympanometryShowPassFailSetting(out bool showPeak)
        {
            return m_deviceManager.USB_GetEL030TympanometryShowPassFailSetting(out showPeak);
        }

        /// <summary>
        /// Queries the docking status first and reads TimpaniDockingStatus only when that query
        /// returns NO_ERRORS; on any error, apiVersion is -1 and the error is returned unchanged.
        /// </summary>
        public ERROR_MSG GetPortableMEAApiVersion(out int apiVersion)
        {
            ERROR_MSG error = m_deviceManager.USB_GetTimpaniDockingStatus();
            if (error != ERROR_MSG.NO_ERRORS)
            {
                apiVersion = -1;
            }
            else
            {
                // Takes the second dot-separated part: a protocol revision of "1.4" yields 4, and
                // "2.10.3" yields 10. A revision without a dot throws IndexOutOfRangeException,
                // and a non-numeric second part throws FormatException; neither is caught here.
                // InvariantCulture keeps the parse independent of the machine's number settings.
                var versionarr = m_deviceManager.TimpaniDockingStatus.TimpaniProtocolRevision.Split('.');
                apiVersion = int.Parse(versionarr[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            return error;
        }
        #region -- IDisposable support --
        /// <summary>
        /// Disposes the wrapped library manager only once, because m_disposedValue turns later
        /// calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    m_deviceManager.Dispose();
                }
                m_disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
