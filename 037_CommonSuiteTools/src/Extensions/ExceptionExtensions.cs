using System;

namespace Common.SuiteTools.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>Reports the exception in the error log, with the time</summary>
        public static void ReportException(this Exception e)
        {
            ErrorLogger.LogWithTime("Error", e);
        }
    }
}
