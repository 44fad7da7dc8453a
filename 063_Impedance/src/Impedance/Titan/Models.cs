/*
 * Holds the ear enum used in instrument test data, plus the instrument-side patient and session
 * records read from the API. Unlike the ApplicationData types, each of these records carries an
 * Index, which WebApiClient puts into instrument URLs.
 */
using System;

namespace Impedance.Titan
{
    public enum Ear
    {
        Undefined = 0,
        Left = 1,
        Right = 2,
        Both = 3,
    }
}

namespace Impedance.Titan.InstrumentData
{
    public enum InstrumentType
    {
        Unspecified = 0,
        Titan = 1,
        AD629 = 2,
    }

    public class Patient
    {
        public int Index { get; set; }

        public Guid? Guid { get; set; }

        public string PatientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime BirthDate { get; set; }
    }

    public class Session
    {
        public int Index { get; set; }

        public string ModuleName { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
