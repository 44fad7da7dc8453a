namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Shows the busy cursor until the UI thread is idle again.
    /// </summary>
    public interface IBusyCursorService
    {
        void StartBusy();
    }
}
