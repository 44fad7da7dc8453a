namespace WelvoVex
{
    using System.Collections.Generic;

    internal static partial class USBConst
    {
        internal const int VERSION_NUMBER_USB_PROTOCOLL_REV_1 = 0x0100;
        internal const int VERSION_NUMBER_USB_PROTOCOLL_REV_2 = 0x0200;

        //// Vendor Id for renesas microcontroller embedded aU1/CT
        internal const int VENDOR_ID = 0x16c0;

        //// Product Id for renesas microcontroller AU1/CT
        internal const int PRODUCT_ID = 0x0824;
        internal const int PRODUCT_ID2 = 0x082A;
        internal const int PRODUCT_ID3 = 0x0832;
        internal const int PRODUCT_ID4 = 0x0833;
        internal const int PRODUCT_ID5 = 0x0838;

        internal const short USB_MESSAGE_LENGTH = 64;

        internal const short USB_MAX_DATA_LENGTH = 15046;

        /// <summary>
        /// maximum length of data which could be handle by the USB communication of aU1/CT
        /// </summary>
        internal const int USB_EXT_MAX_DATA_LENGTH = 7864202;

        internal const byte USB_MSG_NUL = 0x00;
        internal const byte USB_MSG_SOH = 0x01;
        internal const byte USB_MSG_STX = 0x02;
        internal const byte USB_MSG_ETX = 0x03;
        internal const byte USB_MSG_EOT = 0x04;

        /// <summary>
        /// Payload of 61 plus the two bytes before it gives the frame length of 63; the frame
        /// length is one byte less than the 64-byte USB message.
        /// </summary>
        internal const byte USB_MSG_PAYLOAD_LENGTH = 61;
        internal const byte USB_MSG_FRAME_LENGTH = 63;

        /// <summary>
        /// Timeouts are in milliseconds; waiting for ETX allows ten times longer than waiting for
        /// EOT.
        /// </summary>
        internal const int USB_MSG_EOT_TIMEOUT = 2000;
        internal const int USB_MSG_ETX_TIMEOUT = 20000;

        internal const byte USB_MSG_EL001 = 0x01;
        internal const byte USB_MSG_EL002 = 0x00;
        internal const byte USB_MSG_NEXT_FRAME = 0xFF;

        /// <summary>
        /// The split command value differs by protocol revision, so it has to be picked to match
        /// the device's protocol version.
        /// </summary>
        internal const ushort USB_CMD_SPLIT_COMMAND_REV1 = 0x00FF;
        internal const ushort USB_CMD_SPLIT_COMMAND_REV2 = 0x00FE;

        /// <summary>
        /// Response data starts at offset 2, so the leading length bytes are not counted as
        /// response content.
        /// </summary>
        public const int StartIndexResponse = 2;   // Length not included
        internal const int IntervalForStatus = 100;

        /// <summary>
        /// Returns the text stored for the code, or an empty string when the code has no entry.
        /// </summary>
        internal static string GetErrorMessaggeFromCode(uint errorCode)
        {
            string retValue = string.Empty;
            if (Errors.ContainsKey(errorCode))
            {
                Errors.TryGetValue(errorCode, out retValue);
            }

            return retValue;
        }
    }
}
