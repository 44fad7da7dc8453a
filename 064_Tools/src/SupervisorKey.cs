/*
 * The static HaveSupervisor flag calls CheckKey on every read, and its bool return marshals as one
 * byte.
 */
using System.Runtime.InteropServices;

namespace Tools
{
    public partial class SupervisorKey
    {
        public static bool HaveSupervisor
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return CheckKey();
            }
        }
    }
}
