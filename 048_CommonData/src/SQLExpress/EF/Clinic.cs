/*
 * Entity for a clinic row, used by the database-first context, which refuses Code First model
 * building. Its create and update dates are plain strings, not DateTime. Patients and Examiners
 * are virtual navigation collections that EF can override to load lazily.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    using System.Collections.Generic;
    
    public partial class Clinic
    {
        /// <summary>
        /// Creates Patients and Examiners as empty HashSets, so code can add to a new clinic
        /// without a null check.
        /// </summary>
        public Clinic()
        {
            this.Patients = new HashSet<Patient>();
            this.Examiners = new HashSet<Examiner>();
        }
    
        public int id { get; set; }
        public Nullable<System.Guid> uniqueid { get; set; }
        public string createdate { get; set; }
        public string updatedate { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public string zipcode { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string county { get; set; }
        public Nullable<int> country_id { get; set; }
        public string telephone { get; set; }
        public string faxnumber { get; set; }
        public string email { get; set; }
        public string vat_no { get; set; }
        public string remark { get; set; }
        public string xml_info { get; set; }
        public Nullable<int> image_id { get; set; }
    
        public virtual ICollection<Patient> Patients { get; set; }
        public virtual ICollection<Examiner> Examiners { get; set; }
    }
}
