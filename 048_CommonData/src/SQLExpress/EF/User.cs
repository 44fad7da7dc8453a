/*
 * Entity for a login account with username, password column, two nullable access levels and an
 * active flag. This class fixes no meaning for the level numbers. Examiners lists examiner records
 * whose UserId refers to the account, and starts empty.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    using System.Collections.Generic;
    
    public partial class User
    {
        public User()
        {
            this.Examiners = new HashSet<Examiner>();
        }
    
        public int id { get; set; }
        public Nullable<System.Guid> guid { get; set; }
        public Nullable<System.DateTime> createddate { get; set; }
        public Nullable<System.DateTime> updateddate { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public Nullable<int> HighestAccessLevel { get; set; }
        public Nullable<int> DefaultAccessLevel { get; set; }
        public Nullable<bool> active { get; set; }
    
        public virtual ICollection<Examiner> Examiners { get; set; }
    }
}
