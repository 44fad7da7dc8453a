namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// A log of errors: each error is one line of the log file.
    /// </summary>
    public class ErrorLoggerService : LoggerService
    {
        public ErrorLoggerService(bool enableAppend, bool enableDuration, string logFilePath)
            : base("Errors", enableAppend, enableDuration, logFilePath)
        {
        }

        public void LogError(string msg)
        {
            Log(msg);
        }
    }
}
