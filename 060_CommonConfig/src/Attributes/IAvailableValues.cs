using System.Collections.Generic;

namespace Common.Config.Attributes
{
    /// <summary>
    /// IAvailableValues
    /// </summary>
    public interface IAvailableValues
    {
        /// <summary>
        /// Values
        /// </summary>
        List<object> Values { get; }
    }
}
