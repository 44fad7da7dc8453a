/*
 * Pairs a settable equalization with a read-only Response of gain points.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Core.Common
{
    public interface IEqualizationCalculator
    {
        IEqualization Equalization { get; set; }
        GainPoint[] Response { get; }
    }
}
