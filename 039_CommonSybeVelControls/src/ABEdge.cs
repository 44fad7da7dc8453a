/*
 * Enumerations for the shell's app-bar calls: state bits that combine with bitwise OR, request
 * codes, and docking edges. StyledWindow switches on ABEdge to pick a side.
 */
using System;

namespace Common.SybeVel.Controls
{
    [Flags]
    public enum  ABState
    {
        ABS_AUTOHIDE = 0x1,
        ABS_ALWAYSONTOP = 0x2
    }

    public enum ABMsg
    {
        ABM_NEW = 0,
        ABM_REMOVE = 1,
        ABM_QUERYPOS = 2,
        ABM_SETPOS = 3,
        ABM_GETSTATE = 4,
        ABM_GETTASKBARPOS = 5,
        ABM_ACTIVATE = 6,
        ABM_GETAUTOHIDEBAR = 7,
        ABM_SETAUTOHIDEBAR = 8,
        ABM_WINDOWPOSCHANGED = 9,
        ABM_SETSTATE = 10
    }

    public enum ABEdge
    {
        /// <summary>
        /// No edge; StyledWindow's switch has no case for it, so nothing is adjusted.
        /// </summary>
        ABE_UNDEFINED = -1,
        ABE_LEFT = 0,
        ABE_TOP = 1,
        ABE_RIGHT = 2,
        ABE_BOTTOM = 3
    }
}
