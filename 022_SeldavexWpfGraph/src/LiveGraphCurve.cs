/*
 * Graph curve whose constructor always passes true as the dynamicCurve flag.
 */
namespace Seldavex.WpfGraph
{
    public class LiveGraphCurve : GraphCurve
    {
        public LiveGraphCurve() : base(true) { }
    }
}
