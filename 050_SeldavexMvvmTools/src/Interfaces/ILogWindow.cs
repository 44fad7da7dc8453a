namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// The program's log window: writes lines to its log file and shows them when shown.
    /// </summary>
    public interface ILogWindow
    {
        bool IsShown { get; set; }
        bool IsLogging { get; }
        void WriteLine(string text);
        void WriteLineEx(string text, string method);
        string Format(string title, params object[] args);
        void SafeClose();
    }
}
