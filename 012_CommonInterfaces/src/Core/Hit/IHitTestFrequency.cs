/*
 * Facet that gives a test a single settable frequency.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestFrequency
    {
        int Frequency { get; set; } // 200-16000
    }
}
