/*
 * Facet with a StartMsc call and an IsMsc flag.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestMsc
    {
        void StartMsc();
        bool IsMsc { get; }
    }
}
