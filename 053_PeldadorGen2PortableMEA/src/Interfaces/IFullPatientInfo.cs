using Peldador.Gen2.PortableMEA.Exams;

namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Interface with patient info and easy access to its exams
    /// </summary>
    public interface IFullPatientInfo : IPatientInfo {
        /// <summary>
        /// Gets The patient's tympanometry exams. May be null if no tympanometry exam was performed for this patient
        /// </summary>
        /// <value>
        /// A patient's <see cref="Tympanometry" />. Returns null if there are no tympanometry exams for the patient in the result.
        /// </value>
        Tympanometry TympanometryExam { get; }

        /// <summary>
        /// Gets the patient's reflex exam. May be null if no reflex exam was performed for this patient
        /// </summary>
        /// <value>
        /// A patient's <see cref="Reflex" />. Returns null if there are no reflex exams for the patient in the result.
        /// </value>
        Reflex ReflexExam { get; }
    }
}
