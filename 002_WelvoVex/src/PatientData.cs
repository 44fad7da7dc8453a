/*
 * Patient record serialized by data contract under short member names. The gender enum is carried
 * as its name through GenderString, BirthDate may be absent, and CreationDate, being non-nullable,
 * always holds a value.
 */
using System;
using System.Runtime.Serialization;

namespace WelvoVex
{
    [DataContract(Name = "PatientData")]
    public class PatientData
    {
        [DataMember(Name = "FN")]
        public String FirstName { get; set; }
        [DataMember(Name = "LN")]
        public String LastName { get; set; }
        [DataMember(Name = "BD")]
        public DateTime? BirthDate { get; set; }
        public Gender Gender { get; set; }
        [DataMember(Name = "GE")]
        public String GenderString
        {
            // Returns null when Gender holds a value with no named member.
            get
            { return Enum.GetName(typeof(Gender), (Object)Gender); }
            set
            {
                Gender g;
                // Null or unknown text maps to Gender.U rather than throwing during
                // deserialization.
                if (Enum.TryParse<Gender>(value, out g))
                { Gender = g; }
                else
                { Gender = Gender.U; }
            }
        }
        [DataMember(Name = "IT")]
        public DateTime CreationDate { get; set; }
    }
}
