/*
 * Sequential layout of the sizing limits sent with WM_GETMINMAXINFO; StyledWindow edits a copy and
 * writes it back.
 */
using System.Runtime.InteropServices;

namespace Common.SybeVel.Controls
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {	
        public POINT ptReserved;		
        public POINT ptMaxSize;		
        public POINT ptMaxPosition;		
        public POINT ptMinTrackSize;		
        public POINT ptMaxTrackSize;			
    }
}
