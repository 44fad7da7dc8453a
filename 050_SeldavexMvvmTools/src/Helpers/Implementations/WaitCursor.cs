using System;
using Seldavex.MvvmTools.Services;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Shows the busy cursor for a block of work (through the registered busy cursor service,
    /// which clears it when the user interface is idle again).
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
            SeldavexServiceProvider.ResolveOrDefault<IBusyCursorService>()?.StartBusy();
        }

        public void Dispose()
        {
        }
    }
}
