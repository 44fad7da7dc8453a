/*
 * Runs each patient and exam operation against the portable MEA device manager under one
 * per-instance lock and turns the device's ERROR_MSG return codes into exceptions. LOCKED becomes
 * a PortableMEADeviceLockedException, except in GetCurrentSessionId. Any other code that is not
 * NO_ERRORS becomes a PortableMEACommunicationException whose source is the name of the device
 * API. Raw device records are mapped into this library's IExamInfo and IPatientInfo objects and
 * returned in read-only collections. GetPatientInfo builds its result from two device reads, the
 * patient data and the patient CRC, both made inside the same locked section.
 */
using WelvoVex;
using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.DTO;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Provides methods to transer data for currently connected portable MEA device.
    /// </summary>
    internal class DataTransferManager : BaseDataTransferManager, IDataTransfer
    {
        #region Member Variables

        /// <summary>
        /// Logs messages
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Synchronization object for all reading and writing operations.
        /// </summary>
        private object m_transferLock;

        #endregion

        #region Initialization and Destroying Functions

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferManager" /> class.
        /// </summary>
        /// <param name="deviceManager">Portable MEA device manager instance.</param>
        /// <param name="admittanceConversionFactorsDTO">Factors to convert values received from the device.</param>
        public DataTransferManager(IPortableMEADeviceManager deviceManager, AdmittanceConversionFactorsDTO admittanceConversionFactorsDTO) :
            base(deviceManager, admittanceConversionFactorsDTO)
        {
            // The lock is per instance, so two DataTransferManager objects over the same device
            // manager do not block each other; only calls through this instance are serialized.
            m_transferLock = new object();
        }

        #endregion

        #region Public Member Functions

        /// <inheritdoc />
        public void DeletePatient(int patientId)
        {
            // The device call and the checks on its result happen inside one locked section, so no
            // other operation on this instance can run between them.
            lock (m_transferLock)
            {
                ERROR_MSG em = m_deviceManager.DeletePatient(patientId);

                // LOCKED must be tested before the general NO_ERRORS test, which would otherwise
                // report it as a communication error.
                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error("Device is locked. Cannot delete patient.");
                    throw new PortableMEADeviceLockedException("DeletePatient");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    m_log.Error($"Error deleting patient {patientId} from device: {em}");
                    // The source string is the device API's name, which the exception exposes
                    // through Source and puts in its message.
                    throw new PortableMEACommunicationException("DeletePatient", em);
                }

                m_log.Info($"Patient with ID {patientId} deleted from device.");
            }
        }

        /// <inheritdoc />
        public void DeletePatientExam(int patientId, int examId)
        {
            lock (m_transferLock)
            {
                // Both IDs go straight to the device; whether the pair exists is decided only by
                // the returned code.
                ERROR_MSG em = m_deviceManager.DeletePatientExam(patientId, examId);

                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error("Device is locked. Cannot delete patient exam.");
                    throw new PortableMEADeviceLockedException("DeletePatientExam");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    m_log.Error($"Error deleting exam {examId} for patient {patientId} from device: {em}");
                    throw new PortableMEACommunicationException("DeletePatientExam", em);
                }

                m_log.Info($"Exam with ID {examId} of patient with ID {patientId} deleted from device.");
            }
        }

        /// <inheritdoc />
        public int GetCurrentSessionId()
        {
            // No locked-device check here: a locked device surfaces as a plain communication
            // exception with LOCKED as its code.
            lock (m_transferLock)
            {
                ERROR_MSG em = m_deviceManager.GetCurrentSessionId(out int sessionId);
                // The out sessionId is only returned when the code is NO_ERRORS; on any other code
                // it is discarded and an exception is thrown.
                if (em != ERROR_MSG.NO_ERRORS)
                {
                    m_log.ErrorFormat("Error getting current session ID from device: {0}", em);
                    throw new PortableMEACommunicationException("GetCurrentSessionId", em);
                }

                return sessionId;
            }
        }

        /// <inheritdoc />
        public ReadOnlyCollection<IExamInfo> GetExamInfoForPatient(int patientId)
        {
            lock (m_transferLock)
            {
                // examList is only read after both error checks pass.
                ERROR_MSG em = m_deviceManager.GetExamMetadataForPatient(patientId, out ExamMetadataList examList);
                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error($"Device is locked. Cannot get exam info for patient {patientId}.");
                    throw new PortableMEADeviceLockedException("GetExamMetadataForPatient");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    // Unlike the other failure paths in this class, this one throws without
                    // logging first.
                    throw new PortableMEACommunicationException("GetExamMetadataForPatient", em);
                }

                // The capacity is set to the device's count, but entries with unknown types are
                // skipped, so the result can be shorter. For example, three records with one
                // unknown type give two entries.
                List<IExamInfo> ei = new List<IExamInfo>(examList.Count);
                foreach (ExamMetadata meta in examList)
                {
                    ExamType examType;
                    // Translates the device library's exam type into the local ExamType enum. The
                    // global::WelvoVex prefix selects the device library's enum, because the plain
                    // name ExamType refers to the enum used for examType.
                    switch (meta.Type)
                    {
                        case global::WelvoVex.ExamType.TYMP:
                            examType = ExamType.Tympanometry;
                            break;
                        case global::WelvoVex.ExamType.REFLEX:
                            examType = ExamType.Reflex;
                            break;
                        default:
                            // An unknown type is logged and skipped with continue, so it never
                            // reaches the ExamInfo constructor.
                            m_log.Warn($"Unknown exam type {meta.Type} for exam {meta.Id} of patient {patientId}. Skipping.");
                            continue;
                    }

                    // The device's id, date and transferred flag are passed through unchanged.
                    IExamInfo eInfo = new ExamInfo(meta.Id, examType, meta.ExamDate, meta.TransferredFlag);
                    ei.Add(eInfo);
                }

                m_log.Info($"Retrieved {ei.Count} exams for patient with ID {patientId} from device.");
                return new ReadOnlyCollection<IExamInfo>(ei);
            }
        }

        /// <inheritdoc />
        public uint GetPatientCrc(int patientId)
        {
            lock (m_transferLock)
            {
                // The CRC comes back as an unsigned 32-bit value and is returned as is.
                ERROR_MSG em = m_deviceManager.GetCRCForPatient(patientId, out uint crcValue);
                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error($"Device is locked. Cannot get CRC for patient {patientId}.");
                    throw new PortableMEADeviceLockedException("GetCRCForPatient");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    m_log.Error($"Error getting CRC for patient {patientId} from device: {em}");
                    throw new PortableMEACommunicationException("GetCRCForPatient", em);
                }

                m_log.Info($"Retrieved CRC for patient with ID {patientId} from device.");
                return crcValue;
            }
        }

        /// <inheritdoc />
        public ReadOnlyCollection<int> GetPatientIds()
        {
            lock (m_transferLock)
            {
                // The same call is also used elsewhere to probe whether the device is locked. Here
                // the list itself is the result.
                ERROR_MSG em = m_deviceManager.GetPatientIdList(out int[] patientIds);
                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error($"Device is locked. Cannot get patient ID list.");
                    throw new PortableMEADeviceLockedException("GetPatientIdList");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    m_log.ErrorFormat("Error getting patient ID list from device: {0}", em);
                    throw new PortableMEACommunicationException("GetPatientIdList", em); ;
                }

                m_log.Info($"Retrieved {patientIds.Length} patient IDs from device.");
                // ReadOnlyCollection wraps the array returned by the device manager. The count
                // logged above is that array's length.
                return new ReadOnlyCollection<int>(patientIds);
            }
        }

        /// <inheritdoc />
        public IPatientInfo GetPatientInfo(int patientId)
        {
            lock (m_transferLock)
            {
                // patientData is only read after the LOCKED and error checks.
                ERROR_MSG em = m_deviceManager.GetPatientInfo(patientId, out PatientData patientData);
                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error($"Device is locked. Cannot get info for patient {patientId}.");
                    throw new PortableMEADeviceLockedException("GetPatientInfo");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException("GetPatientInfo", em);
                }

                // The call re-enters m_transferLock on the same thread. Monitor locks are
                // reentrant, so this does not deadlock. This second call can throw its own locked
                // or communication exception, with source GetCRCForPatient, even after the patient
                // data read has succeeded.
                uint patientCrc = GetPatientCrc(patientId);

                m_log.Info($"Retrieved info for patient with ID {patientId} from device.");
                // Combines the device's patient fields and the CRC from the second call into one
                // PatientInfo.
                return new PatientInfo(patientId, patientData.FirstName, patientData.LastName, patientData.BirthDate, patientData.Gender, patientData.CreationDate, patientCrc);
            }
        }

        /// <inheritdoc />
        public void MarkExamAsTransferred(int patientId, int examId)
        {
            lock (m_transferLock)
            {
                // Only the returned code tells whether the exam was marked. No state in this class
                // changes.
                ERROR_MSG em = m_deviceManager.MarkExamAsTransferred(patientId, examId);
                if (em == ERROR_MSG.LOCKED)
                {
                    m_log.Error($"Device is locked. Cannot mark as transferred exam {examId} of patient {patientId}");
                    throw new PortableMEADeviceLockedException("MarkExamAsTransferred");
                }

                if (em != ERROR_MSG.NO_ERRORS)
                {
                    m_log.ErrorFormat("Error marking exam {0} for patient {1} as transferred on device: {2}", examId, patientId, em);
                    throw new PortableMEACommunicationException("MarkExamAsTransferred", em);
                }

                m_log.Info($"Marked exam with ID {examId} of patient with ID {patientId} as transferred on device.");
            }
        }

        #endregion
    }
}
