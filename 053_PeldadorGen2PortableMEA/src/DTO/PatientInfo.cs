using Peldador.Gen2.PortableMEA.Extensions;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;

namespace Peldador.Gen2.PortableMEA.DTO
{
    /// <summary>
    /// A patient stored on the device, with the CRC of its record at the time it was read.
    /// </summary>
    public class PatientInfo : IPatientInfo
    {
        public int Id { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        public DateTime? BirthDate { get; private set; }

        public Gender Gender { get; private set; }

        public DateTime CreationDate { get; private set; }

        /// <summary>
        /// CRC of the patient and its exams; it changes when the record changes on the device.
        /// </summary>
        public uint Crc { get; private set; }

        internal PatientInfo(int id, string firstName, string lastName, DateTime? birthDate, global::WelvoVex.Gender gender, DateTime creationDate, uint crc)
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            BirthDate = birthDate;
            Gender = gender.ToGender();
            CreationDate = creationDate;
            Crc = crc;
        }
    }
}
