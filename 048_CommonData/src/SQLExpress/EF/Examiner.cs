/*
 * Entity for an examiner row. ClinicId and UserId are both nullable, so an examiner may belong to
 * neither a clinic nor a user account. Unlike the clinic and patient rows, its created and updated
 * dates are real DateTime values, and only the created date is required.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    
    public partial class Examiner
    {
        public int id { get; set; }
        public Nullable<int> ClinicId { get; set; }
        public Nullable<int> UserId { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public string FirstName { get; set; }
        public string Lastname { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string County { get; set; }
        public Nullable<int> CountryId { get; set; }
        public string Telephone { get; set; }
        public string Faxnumber { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string WorkPhone { get; set; }
        public string WorkPhoneDirect { get; set; }
        public string WorkMobile { get; set; }
        public string WorkEmail { get; set; }
        public Nullable<bool> IsEvaluator { get; set; }
        public Nullable<int> ImageId { get; set; }
        public string AdditionalXmlInfo { get; set; }
    
        /// <summary>
        /// Clinic and User each carry an Examiners collection of this type, so these two references
        /// are the single-valued side of those collections.
        /// </summary>
        public virtual Clinic Clinic { get; set; }
        public virtual User User { get; set; }
    }
}
