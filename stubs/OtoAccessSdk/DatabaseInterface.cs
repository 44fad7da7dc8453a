// Stand-in for the data contracts of the OtoAccess practice-database SDK (SELDAVEX.Common.DatabaseInterface):
// the practice database, its patients, their sessions and the tests in a session, with only the members
// OtoAccess.dll calls. Nothing here implements them: the practice database gives them (see AtlasDatabase).
using System;
using System.Collections.Generic;

namespace SELDAVEX.Common.DatabaseInterface
{
    /// <summary>
    /// Which database the practice software keeps its patients in.
    /// </summary>
    public enum DatabaseType
    {
        Atlas,
        NOAH
    }

    public interface IDatabase
    {
        bool IsConnected { get; }
        DatabaseType DatabaseType { get; }
        IExaminer SelectedExaminer { get; }
        IPatient SelectedPatient { get; }

        /// <summary>
        /// Lets the user pick a patient; true when one was chosen.
        /// </summary>
        bool ShowPatientSelector();
        void Disconnect();
    }

    public interface IExaminer
    {
        string Name { get; }
        Guid UniqueId { get; }
    }

    public interface IPatient
    {
        int Id { get; }
        Guid UniqueId { get; }
        string FirstName { get; }
        string LastName { get; }
        string Middlename { get; }
        global::Common.Interfaces.Enums.Gender Gender { get; }
        DateTime? BirthDate { get; }
        string SocialSecurityNumber { get; }
        DateTime CreateDate { get; }
        bool? Active { get; }
        string Physician { get; }
        string Remarks { get; }
        string Address { get; }
        string Address2 { get; }
        string City { get; }
        string ZipCode { get; }
        string State { get; }
        string Country { get; }
        int CountryId { get; }
        string Phone { get; }
        string Mobile { get; }
        string Email { get; }
        IEnumerable<ISession> Sessions { get; }

        /// <summary>
        /// A new record of type T (a session) that belongs to this patient.
        /// </summary>
        T GetInstance<T>() where T : class;
    }

    public interface ISession
    {
        int Id { get; }
        Guid ApplicationId { get; set; }
        Guid ModuleId { get; set; }
        string Name { get; set; }
        string Description { get; }
        int MajorVersion { get; set; }
        string Report { get; set; }
        DateTime CreateDate { get; }
        DateTime UpdateDate { get; }
        IEnumerable<ITest> Tests { get; }

        /// <summary>
        /// A new record of type T (a test) that belongs to this session.
        /// </summary>
        T GetInstance<T>() where T : class;

        /// <summary>
        /// Writes the session, and with withTests its tests, to the practice database.
        /// </summary>
        void Save(bool withTests);
    }

    public interface ITest
    {
        string Name { get; set; }
        int EarSideId { get; set; }
        byte[] Data { get; set; }
        string Settings { get; set; }
    }
}
