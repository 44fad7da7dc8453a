/*
 * Facet exposing a test's precalibration control as read-only.
 */
using Common.Interfaces.Core.RemHit;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestPrecalibrator
    {
        IPrecalibrationControl Precalibrator { get; }
    }
}
