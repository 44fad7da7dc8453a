using System.Linq;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;

namespace Modules.HitModule.ViewModels.Tests
{
    internal static class HitSessions
    {
        /// <summary>
        /// The data set of a HIT test in the ear's session; with create, an empty one is added
        /// when the session has none. Null when the ear has no session.
        /// </summary>
        public static HitDataSet GetHitDataSet(this HitModuleViewModel hitModuleViewModel, Earside earside, TestId testId, bool create)
        {
            var session = hitModuleViewModel.Session[earside.Index()];
            var dataSet = session?.FirstOrDefault(d => d.TestId == testId) as HitDataSet;
            if (dataSet == null && create && session != null)
            {
                dataSet = new HitDataSet(testId);
                session.Add(dataSet, false);
            }
            return dataSet;
        }
    }
}
