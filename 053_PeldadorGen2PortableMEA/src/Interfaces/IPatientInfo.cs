using System;

namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Information on the patient.
    /// </summary>
    public interface IPatientInfo {
        /// <summary>
        /// Gets the patient's unique identifier.
        /// </summary>
        /// <value>
        /// The patient's unique identifier.
        /// </value>
        int Id { get; }

        /// <summary>
        /// Gets the patient's first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        string FirstName { get; }

        /// <summary>
        /// Gets the patient's last name.
        /// </summary>
        /// <value>
        /// Last name.
        /// </value>
        string LastName { get; }

        /// <summary>
        /// Gets the patient's date of birth.
        /// </summary>
        /// <value>
        /// Null if the date of birth was not set or not supported on the device
        /// </value>
        DateTime? BirthDate { get; }

        /// <summary>
        /// Gets the patient's gender.
        /// </summary>
        /// <value>
        /// The gender.
        /// </value>
        Gender Gender { get; }

        /// <summary>
        /// Gets the date of create or last modify time stamp of the profile in the device
        /// </summary>
        /// <value>
        /// The modified date(in UTC).
        /// </value>
        DateTime CreationDate { get; }
    }
}
