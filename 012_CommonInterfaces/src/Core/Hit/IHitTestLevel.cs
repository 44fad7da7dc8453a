/*
 * Facet that gives a test a single settable level.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestLevel
    {
        double Level { get; set; } // dBVrms
    }
}
