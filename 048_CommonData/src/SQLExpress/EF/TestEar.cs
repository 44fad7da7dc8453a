/*
 * Lookup entity for an ear side. Its Tests set starts empty and collects the tests that reference
 * it.
 */
namespace Common.Data.SQLExpress.EF
{
    using System.Collections.Generic;
    
    public partial class TestEar
    {
        public TestEar()
        {
            this.Tests = new HashSet<Test>();
        }
    
        public int Id { get; set; }
        public string EarSide { get; set; }
    
        public virtual ICollection<Test> Tests { get; set; }
    }
}
