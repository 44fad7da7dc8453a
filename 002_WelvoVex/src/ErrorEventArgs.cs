using System;

namespace WelvoVex
{
    /// <summary>
    /// A board error: its code and how severe it is.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public uint ErrorCode { get; private set; }
        public ERROR_TYPE ErrorType { get; private set; }

        public ErrorEventArgs(uint errorCode, ERROR_TYPE errorType)
        {
            ErrorCode = errorCode;
            ErrorType = errorType;
        }
    }
}
