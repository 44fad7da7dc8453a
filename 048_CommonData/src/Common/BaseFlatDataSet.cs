/*
 * Abstract base for data sets tied to no test, passing TestId.None and null to BaseDataSet.
 */
using Common.Interfaces.Enums;

namespace Common.Data.Common
{
    public abstract class BaseFlatDataSet : BaseDataSet
    {
        protected BaseFlatDataSet() : base(TestId.None, null) { }
    }
}
