/*
 * Event data for the linearization status of one LINE: a percentage, a short code and an error
 * flag. The constructor stores them as given, so the percentage is not clamped here.
 */
using System;

namespace WelvoVex
{
    public class LinearizationStatusEventArgs : EventArgs
    {
        public LINE Line { get; private set; }
        public byte Percentage { get; private set; }
        public short Code { get; private set; }
        public bool Error { get; private set; }

        public LinearizationStatusEventArgs(LINE line, byte percentage, short code, bool error)
        {
            Line = line;
            Percentage = percentage;
            Code = code;
            Error = error;
        }
    }
}
