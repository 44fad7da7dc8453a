/*
 * Holds one USB command with its outgoing bytes, response bytes, state, send count and a wait
 * handle. The byte buffers are kept between uses and only grow, while separate length fields mark
 * how much of each is current.
 */
using System;
using System.Threading;

namespace WelvoVex
{
    internal class USBCommandObject
    {
        private byte[] m_message;
        private int m_responseLength;
        private int m_messageLength;
        private byte[] m_response;

        public USBCommandObject()
        {
            Reset();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one skips Reset, so CommandTimeout and
        /// NumberOfPackages stay 0 and the state starts as ToBeProcessed.
        /// </summary>
        public USBCommandObject(UInt16 CommandToSend)
        {
            Command = CommandToSend;
            State = USBCommandState.ToBeProcessed;
            SendingCount = 0;
            m_messageLength = 0;
        }

        public int CommandTimeout { get; set; }
        public int NumberOfPackages { get; set; }
        public UInt16 Command { get; set; }
        public USBCommandState State { get; set; }
        public DateTime SendingTime { get; set; }
        public int SendingCount { get; set; }
        public bool IsCommandAsync { get; set; }

        public byte[] Response
        {
            get
            {
                // A zero length, whether from Reset or from storing an empty array, yields null
                // rather than an empty array.
                if (m_responseLength == 0)
                {
                    return null;
                }
                var ret = new byte[m_responseLength];
                Array.Copy(m_response, ret, m_responseLength);
                return ret;
            }

            set
            {
                // The buffer is replaced only when it is too small. For example, after a 64-byte
                // response, storing 10 bytes reuses the buffer and sets the length to 10, so the
                // getter copies out just those 10.
                if (m_response == null || (value.Length > m_response.Length))
                {
                    m_response = new byte[value.Length];
                }
                m_responseLength = value.Length;
                Array.Copy(value, m_response, m_responseLength);
            }
        }

        public byte[] Message
        {
            get
            {
                if (m_messageLength == 0)
                {
                    return null;
                }
                var ret = new byte[m_messageLength];
                Array.Copy(m_message,ret, m_messageLength);
                return ret;
            }

            set
            {
                // Null only clears the length; the old buffer stays allocated for the next
                // assignment.
                if (value == null)
                {
                    m_messageLength = 0;
                    return;
                }

                if ((m_message == null) || (value.Length > m_message.Length))
                {
                    m_message = new byte[value.Length];
                }
                m_messageLength = value.Length;
                Array.Copy(value, m_message, m_messageLength);
            }
        }

        public ManualResetEventSlim ManualResetEvent = new ManualResetEventSlim(false);

        /// <summary>
        /// Reset leaves Command, SendingTime and the buffer contents untouched. Because it clears
        /// both lengths, Message and Response then return null.
        /// </summary>
        public void Reset()
        {
            CommandTimeout = 100;
            NumberOfPackages = 1;
            State = USBCommandState.Idle;
            SendingCount = 0;
            m_messageLength = 0;
            m_responseLength = 0;
            IsCommandAsync = false;
            if (ManualResetEvent.IsSet)
            {
                ManualResetEvent.Reset();
            }
        }
    }
}
