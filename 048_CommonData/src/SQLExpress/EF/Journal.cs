/*
 * Entity for a stored journal entry. It is tied to a patient by the required PatientId.
 * JournalData holds the RTF bytes written by SQLExpressJournal.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    
    public partial class Journal
    {
        public int JournalId { get; set; }
        public int PatientId { get; set; }
        public string ModuleId { get; set; }
        public byte[] JournalData { get; set; }
        public bool Active { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
    
        public virtual Patient Patient { get; set; }
    }
}
