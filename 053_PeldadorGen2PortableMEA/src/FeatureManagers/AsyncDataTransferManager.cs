/*
 * Transfers every patient stored on the portable device, with their exams, in one asynchronous
 * call. GetDevicePatientsAsync runs the blocking device-manager calls on a thread-pool task. It
 * fetches the patient ID list, then for each ID reads the patient record, exam metadata and CRC,
 * and pulls each tympanometry or reflex exam through transfer helpers inherited from the base
 * class. Progress is reported on a 0–100 scale, and cancellation is checked between patients, so
 * an interrupted transfer still returns the patients finished so far.
 */
using WelvoVex;
using Peldador.Gen2.PortableMEA.DTO;
using Peldador.Gen2.PortableMEA.Exams;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LOGGER = log4net.ILog;
using LOGGING_MANAGER = log4net.LogManager;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Asynchronous data transfer from the device.
    /// </summary>
    internal class AsyncDataTransferManager : BaseDataTransferManager, IAsyncDataTransfer
    {
        /// <summary>
        /// One logger for the class, resolved from the declaring type and shared by all instances.
        /// </summary>
        private static readonly LOGGER m_log = LOGGING_MANAGER.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal AsyncDataTransferManager(IPortableMEADeviceManager deviceManager, AdmittanceConversionFactorsDTO admittanceConversionFactorsDTO)
           : base(deviceManager, admittanceConversionFactorsDTO)
        {
        }

        /// <summary>
        /// Gets the list of Patient information stored on the device.
        /// </summary>
        /// <param name="progress">The progress of the data transfer (0 = started, 100 = finished).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The patients transferred from the device, with their exams.</returns>
        /// <exception cref="PortableMEADeviceLockedException">The device is locked.</exception>
        /// <exception cref="PortableMEACommunicationException">A device call returned an error.</exception>
        public async Task<IEnumerable<IFullPatientInfo>> GetDevicePatientsAsync(IProgress<double?> progress = null,
            CancellationToken cancellationToken = default)
        {
            // Reported before the thread-pool task starts, so callers see activity while the ID
            // list is still being fetched.
            progress?.Report(1);
            IEnumerable<IFullPatientInfo> ret = await Task.Run(() =>
            {
                ERROR_MSG err = m_deviceManager.GetPatientIdList(out int[] patientIdList);
                // A locked device gets its own exception type and is checked before the generic
                // error test, so callers can tell it apart from other device errors.
                if (err == ERROR_MSG.LOCKED)
                {
                    throw new PortableMEADeviceLockedException("Unlock device before transferring data"); ;
                }
                if (err != ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException(nameof(m_deviceManager.GetPatientIdList), err);
                }
                progress?.Report(5);

                List<IFullPatientInfo> fullPatientList = new List<IFullPatientInfo>();
                for (int i = 0; i < patientIdList.Length; i++)
                {
                    // Cancellation is only checked here, once per patient, so a patient already
                    // started always finishes. Breaking instead of throwing returns the patients
                    // gathered so far, and the final 100 is still reported.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        m_log.Info("Data transfer cancelled by user");
                        break;
                    }

                    // get basic patient details
                    err = m_deviceManager.GetPatientInfo(patientIdList[i], out PatientData patientDataDTO);
                    if (err != ERROR_MSG.NO_ERRORS)
                    {
                        throw new PortableMEACommunicationException(nameof(m_deviceManager.GetPatientInfo), err);
                    }

                    // get all exam metadatas
                    err = m_deviceManager.GetExamMetadataForPatient(patientIdList[i], out ExamMetadataList examMetaData);
                    if (err != ERROR_MSG.NO_ERRORS)
                    {
                        throw new PortableMEACommunicationException(nameof(m_deviceManager.GetExamMetadataForPatient), err);
                    }

                    // get CRC for patient and its exams
                    err = m_deviceManager.GetCRCForPatient(patientIdList[i], out uint crc);
                    if (err != ERROR_MSG.NO_ERRORS)
                    {
                        throw new PortableMEACommunicationException(nameof(m_deviceManager.GetCRCForPatient), err);
                    }
                    FullPatientInfo fullPatient = new FullPatientInfo(patientIdList[i], patientDataDTO.FirstName, patientDataDTO.LastName,
                        patientDataDTO.BirthDate, patientDataDTO.Gender, patientDataDTO.CreationDate, crc);

                    // Each patient has one slot per exam type. If the metadata lists several exams
                    // of the same type, each one is transferred and the last assigned replaces the
                    // earlier ones.
                    foreach (ExamMetadata examData in examMetaData)
                    {
                        switch (examData.Type)
                        {
                            case global::WelvoVex.ExamType.TYMP:
                                {
                                    Tympanometry exam = TransferTympanometryExam(patientIdList[i], examData.Id);
                                    fullPatient.TympanometryExam = exam;
                                    break;
                                }
                            case global::WelvoVex.ExamType.REFLEX:
                                {
                                    Reflex exam = TransferAcousticReflexExam(patientIdList[i], examData.Id);
                                    fullPatient.ReflexExam = exam;
                                    break;
                                }
                            default:
                                // Unknown exam types are logged and skipped instead of failing the
                                // whole transfer.
                                m_log.Warn($"Ignoring unknown exam type {examData.Type} for exam {examData.Id} of patient {patientIdList[i]}");
                                break;
                        }
                    }
                    fullPatientList.Add(fullPatient);

                    // Maps loop position onto 5–100. With 4 patients, the first reports 5 + 1/4·95
                    // = 28.75 and the last reports exactly 100. With no patients the loop never
                    // runs, and progress jumps from 5 to 100 after the task ends.
                    progress?.Report(5.0 + ((i + 1) / (double)Math.Max(1, patientIdList.Count()) * 95.0)); // weight the loop 5-100
                }
                return fullPatientList;
            }).ConfigureAwait(false);

            // Because of ConfigureAwait(false), this report and the return may run on a
            // thread-pool thread rather than in the caller's context.
            progress?.Report(100);

            return ret;
        }
    }
}
