/*
 * Integer x and y pair, used in MINMAXINFO for positions and sizes.
 */
namespace Common.SybeVel.Controls
{
    public struct POINT
    {
        public int x;
        public int y;
    }
}
