using Peldador.Gen2.PortableMEA.Exams;
using System.Collections.ObjectModel;


namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Data transfer related functions. Patients and exams can be retrieved, transferred and deleted.
    /// </summary>
    public interface IDataTransfer {
        /// <summary>
        /// Gets the transfer session identifier.
        /// </summary>
        /// <returns>
        /// A numeric value used to identify the changes since the last transfer 
        /// </returns>
        int GetCurrentSessionId();

        /// <summary>
        /// Gets all patient identifiers.
        /// </summary>
        /// <returns>
        /// Patient ids
        /// </returns>
        ReadOnlyCollection<int> GetPatientIds();

        /// <summary>
        /// Gets the patient information based on the patient id
        /// </summary>
        /// <param name="patientId">The patient id.</param>
        /// <returns>
        /// <see cref="IPatientInfo" />
        /// </returns>
        IPatientInfo GetPatientInfo(int patientId);

        /// <summary>
        /// Gets the patient CRC
        /// </summary>
        /// <param name="patientId">The patient unique id.</param>
        /// <returns>Patient's CRC</returns>
        uint GetPatientCrc(int patientId);

        /// <summary>
        /// Deletes the patient based on the patient identifier.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        void DeletePatient(int patientId);

        /// <summary>
        /// Gets the exam information for a specific patient.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <returns>
        /// A <see cref="ReadOnlyCollection{IExamInfo}" />
        /// </returns>
        ReadOnlyCollection<IExamInfo> GetExamInfoForPatient(int patientId);

        /// <summary>
        /// Deletes the patient exam.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="examId">The exam identifier.</param>
        void DeletePatientExam(int patientId, int examId);

        /// <summary>
        /// Transfers the tympanometry exam.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="examId">The exam identifier.</param>
        /// <returns>The tympanometry exam for the requested patient and exam id.</returns>
        Tympanometry TransferTympanometryExam(int patientId, int examId);

        /// <summary>
        /// Transfers the acoustic reflex exam.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="examId">The exam identifier.</param>
        /// <returns>The acoustic reflex exam for the requested patient and exam id.</returns>
        Reflex TransferAcousticReflexExam(int patientId, int examId);

        /// <summary>
        /// Marks an exam as transferred.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="examId">The exam identifier.</param>
        void MarkExamAsTransferred(int patientId, int examId);
    }
}
