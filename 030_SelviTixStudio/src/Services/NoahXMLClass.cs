/*
 * Bundles action and modification dates, a public data string and a set of data sets, without
 * behaviour.
 */
using Common.Interfaces.Data;
using System;
using System.Collections.Generic;
namespace SelviTix.Studio.Services
{
    class NoahXMLClass
    {
        public DateTime? ActionDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string PublicData { get; set; }
        public IEnumerable<IDataSet> DataSets { get; set; }
    }
}
