/*
 * Extends a device patient record with the tympanometry and reflex exams read with it; the
 * constructor forwards identity, dates, library gender and CRC to PatientInfo, and the exam
 * properties are set internally afterwards.
 */
using Peldador.Gen2.PortableMEA.Exams;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;

namespace Peldador.Gen2.PortableMEA.DTO
{
    /// <summary>
    /// A patient with the exams transferred with it.
    /// </summary>
    public class FullPatientInfo : PatientInfo, IFullPatientInfo
    {
        public Tympanometry TympanometryExam { get; internal set; }

        public Reflex ReflexExam { get; internal set; }

        internal FullPatientInfo(int id, string firstName, string lastName, DateTime? birthDate, global::WelvoVex.Gender gender, DateTime creationDate, uint crc)
            : base(id, firstName, lastName, birthDate, gender, creationDate, crc)
        {
        }
    }
}
