/*
 * Message data made of a type code with explicit integer values, a payload object and a string
 * about the payload's type.
 */
using System;

namespace Impedance.Titan
{
    public class Notification
    {
        public enum NotificationType : int
        {
            Ping = 0,
            NewData = 1,
            NewPrinterReport = 2,
            ConnectionLost = 3,
            InstrumentSessionSaved = 4
        }

        public NotificationType Type { get; set; }

        public string PayloadType { get; set; }

        public object Payload { get; set; }
    }
}
