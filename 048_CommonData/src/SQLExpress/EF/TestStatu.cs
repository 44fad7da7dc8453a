/*
 * Lookup entity for a test status text. Its Tests set starts empty and collects the Test rows that
 * reference it.
 */
namespace Common.Data.SQLExpress.EF
{
    using System.Collections.Generic;
    
    public partial class TestStatu
    {
        public TestStatu()
        {
            this.Tests = new HashSet<Test>();
        }
    
        public int Id { get; set; }
        public string Status { get; set; }
    
        public virtual ICollection<Test> Tests { get; set; }
    }
}
