/*
 * Defines two plain data holders. USBDevice records a device's description, serial number and
 * audio flag, fixed at construction because its setters are private. UsbMessageReceivedEventArgs
 * carries a received message's code, payload, type and error status in public, mutable fields.
 */
using System;

namespace WelvoVex
{
    public class USBDevice
    {
        public string Description { get; private set; }

        public string SerialNumber { get; private set; }

        public bool IsAudioUSB { get; private set; }
   
        public USBDevice(string desc, string sn, bool isAudioUSB)
        {
            Description = desc;
            SerialNumber = sn;
            IsAudioUSB = isAudioUSB;
        }
    }

    public class UsbMessageReceivedEventArgs : EventArgs
    {
        public UsbMessaggeType MessaggeType; 
        public ushort MessageCode;
        public byte[] MessageData;
        public ERROR_MSG Error;

        /// <summary>
        /// Error defaults to NO_ERRORS here; the four-argument overload sets any other ERROR_MSG
        /// value.
        /// </summary>
        public UsbMessageReceivedEventArgs(ushort MessageCode, byte[] MessageData, UsbMessaggeType messaggeType)
        {
            this.MessageData = MessageData;
            this.MessageCode = MessageCode;
            Error = ERROR_MSG.NO_ERRORS;

            MessaggeType = messaggeType;
        }

        public UsbMessageReceivedEventArgs(ushort MessageCode, byte[] MessageData, ERROR_MSG Error, UsbMessaggeType messaggeType)
        {
            this.MessageData = MessageData;
            this.MessageCode = MessageCode;
            this.Error = Error;

            MessaggeType = messaggeType;
        }
    }
}
