/*
 * Sequential rectangle given by edge coordinates; StyledWindow subtracts edges to get sizes.
 */
using System.Runtime.InteropServices;

namespace Common.SybeVel.Controls
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
