using System;
using System.Runtime.InteropServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Lets a windowed program write to the console of the process that started it.
    /// </summary>
    public static class ConsoleHelper
    {
        private const int AttachParentProcess = -1;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int processId);

        /// <summary>Attaches to the parent's console; false when there is none (or off Windows).</summary>
        public static bool Attach()
        {
            try
            {
                return AttachConsole(AttachParentProcess);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
