/*
 * Frames text messages over a link that carries strings, and hands them back as whole messages.
 * Write sends a message in one piece when its encoded byte count fits the link's MaxMessageLength;
 * otherwise it sends the fewest near-equal fragments that fit. Either way a separate "\n" write
 * follows. When the link raises DataReceived, its strings are collected in a shared StringBuilder
 * until a lone "\n" arrives, and the built message is then queued for Read. Open must be called
 * first to attach the link's events. One lock guards both buffers.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;

namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Class MMFMessageProcessor.
    /// Splits and adds ending to outgoing messages, processes and joins incoming messages.
    /// Implements <see cref="Peldador.Gen2.Core.Interfaces.ILinkLayer" />
    /// </summary>
    /// <seealso cref="Peldador.Gen2.Core.Interfaces.ILinkLayer" />
    internal class MMFMessageProcessor : ILinkLayer
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IMMFLinkLayer m_link;
        private object m_lock;
        /// <summary>
        /// Completed incoming messages waiting for Read; filled by OnDataReceived, emptied by Read
        /// and Close.
        /// </summary>
        private List<string> m_jsonMessages;
        /// <summary>
        /// Holds a partial incoming message across DataReceived events until its terminator
        /// arrives.
        /// </summary>
        private StringBuilder m_sb;
        private Encoding m_encoding;
        private const string END_MESSAGE = "\n";

        internal MMFMessageProcessor(IMMFLinkLayer link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link), "Link cannot be null");
            }

            m_link = link;
            m_lock = new object();
            m_jsonMessages = new List<string>();
            m_sb = new StringBuilder();

            // The exception fallbacks make GetByteCount throw rather than substitute characters
            // the encoding cannot represent, such as a non-ASCII character under ASCII. The
            // resulting EncoderFallbackException is an ArgumentException, so Write rethrows it
            // without logging.
            switch (m_link.MessageEncodingType)
            {
                case MessageEncodingType.ASCII:
                    m_encoding = Encoding.GetEncoding("ASCII", new EncoderExceptionFallback(), new DecoderExceptionFallback());
                    break;
                case MessageEncodingType.UTF8:
                    m_encoding = Encoding.GetEncoding("UTF-8", new EncoderExceptionFallback(), new DecoderExceptionFallback());
                    break;
                default:
                    throw new ArgumentException($"Unsupported message encoding type: {m_link.MessageEncodingType}");
            }
            // "\n" encodes to one byte in both encodings, so this check only rejects a
            // MaxMessageLength below 1.
            if (m_encoding.GetByteCount(END_MESSAGE) > m_link.MaxMessageLength)
            {
                throw new ArgumentException($"Link max message length ({m_link.MaxMessageLength}) is too small to accommodate the end message sequence");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the link is open.
        /// </summary>
        /// <value><c>true</c> if the link is open; otherwise, <c>false</c>.</value>
        public bool IsOpen
        {
            get
            {
                return m_link.IsOpen;
            }
        }

        /// <summary>
        /// Occurs when new data is ready to be read.
        /// </summary>
        public event EventHandler DataReceived;
        /// <summary>
        /// Occurs when data has been sent through the link.
        /// </summary>
        public event EventHandler DataSent;

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            lock (m_lock)
            {
                m_link.Close();
                m_link.DataSent -= OnDataSent;
                m_link.DataReceived -= OnDataReceived;
                // Unread queued messages and any half-received message are discarded.
                m_jsonMessages.Clear();
                m_sb.Clear();
            }
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        public void Open()
        {
            lock (m_lock)
            {
                // Handlers are attached before the link opens, so data arriving as soon as it
                // opens reaches OnDataReceived.
                m_link.DataReceived += OnDataReceived;
                m_link.DataSent += OnDataSent;
                m_link.Open();
            }
        }

        /// <summary>
        /// Reads data from the Link.
        /// </summary>
        public ICollection<string> Read()
        {
            lock (m_lock)
            {
                // Copies and clears under the lock, so each completed message is returned exactly
                // once; the list is empty when nothing is pending.
                var ret = new List<string>(m_jsonMessages);
                m_jsonMessages.Clear();
                return ret;
            }
        }

        /// <summary>
        /// Writes specified data.
        /// Splits the data into packages if the string byte count exceeds the Link max message length.
        /// All messages are ended with a <see cref="END_MESSAGE" /> character.
        /// </summary>
        /// <param name="data">Data to write.</param>
        public void Write(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException("Data cannot be null or empty", nameof(data));
            }

            lock (m_lock)
            {
                try
                {
                    // Only the payload is compared with the limit, because the terminator always
                    // goes out as its own write.
                    if (m_encoding.GetByteCount(data) <= m_link.MaxMessageLength)
                    {
                        m_link.Write(data);
                        m_link.Write(END_MESSAGE);
                    }
                    else
                    {
                        List<string> splitMessageList;
                        // Starts at two fragments and adds one until every fragment fits. For
                        // example, with MaxMessageLength 10, 25 ASCII characters split into 13 and
                        // 12 bytes, both too long; three fragments give 9, 8 and 8, which fit. If
                        // one character encodes to more bytes than the limit, the count eventually
                        // exceeds the data length, and SplitMessage throws an ArgumentException
                        // that is rethrown below.
                        var fragmentsCount = 2;
                        bool valid;
                        do
                        {
                            splitMessageList = SplitMessage(data, fragmentsCount);
                            valid = true;
                            foreach (var m in splitMessageList)
                            {
                                if (m_encoding.GetByteCount(m) > m_link.MaxMessageLength)
                                {
                                    valid = false;
                                    fragmentsCount++;
                                    break;
                                }
                            }
                        } while (!valid);

                        if (splitMessageList == null || splitMessageList.Count == 0)
                        {
                            throw new Exception("Error while splitting message into fragments");
                        }
                        m_log.Debug($"Message split into {splitMessageList.Count} fragments");

                        // Fragments go out back to back with no separator, and the receiver joins
                        // them in m_sb until the single terminator written after the last one.
                        foreach (var message in splitMessageList)
                        {
                            m_link.Write(message);
                        }
                        m_link.Write(END_MESSAGE);
                    }
                }
                catch (ArgumentException)
                {
                    throw;
                }
                catch (InvalidOperationException)
                {
                    throw;
                }
                catch (DeviceConnectionException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Only exceptions not caught above are logged here, including the splitting
                    // failure; every exception is rethrown unchanged.
                    m_log.Error("Error while writing data", e);
                    throw;
                }
            }
        }

        private void OnDataSent(object sender, EventArgs e)
        {
            DataSent?.Invoke(this, EventArgs.Empty);
        }

        private void OnDataReceived(object sender, EventArgs e)
        {
            var dataReceived = false;
            lock (m_lock)
            {
                try
                {
                    // Only an element exactly equal to "\n" ends a message; any other string is
                    // appended, even one with a newline among other text. For example, "ab", "c",
                    // "\n", "d" queues "abc" and leaves "d" pending.
                    var data = m_link.Read();
                    foreach (var d in data)
                    {
                        if (string.Equals(d, END_MESSAGE, StringComparison.Ordinal))
                        {
                            m_jsonMessages.Add(m_sb.ToString());
                            m_sb.Clear();
                            dataReceived = true;
                        }
                        else
                        {
                            m_sb.Append(d);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading or buffering is wrapped, and the event is not
                    // raised.
                    throw new Exception($"Error while processing received data", ex);
                }
            }
            // The event fires once per batch, however many messages that batch completed. It fires
            // after the lock is released, so subscriber code runs without holding m_lock.
            if (dataReceived)
            {
                DataReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Splits the message into fragments with close to equal lengths.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="fragmentsCount">The fragments count.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        private List<string> SplitMessage(string message, int fragmentsCount)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Message cannot be null or empty", nameof(message));
            }
            if (fragmentsCount <= 0)
            {
                throw new ArgumentException("Fragments count must be greater than zero", nameof(fragmentsCount));
            }
            // Requiring at least one character per fragment keeps every fragment non-empty.
            if (message.Length < fragmentsCount)
            {
                throw new ArgumentException($"Fragments count ({fragmentsCount}) cannot be greater than message length ({message.Length})", nameof(fragmentsCount));
            }

            var fragments = new List<string>(fragmentsCount);
            // For example, 10 characters in 3 fragments give a base size of 3 with remainder 1, so
            // the sizes are 4, 3 and 3; each of the first remainder fragments takes one extra
            // character. Sizes count UTF-16 chars, not encoded bytes, which is why Write rechecks
            // byte counts.
            int minFragmentSize = message.Length / fragmentsCount;
            int remainder = message.Length % fragmentsCount;

            int currentIndex = 0;
            for (int i = 0; i < fragmentsCount; i++)
            {
                int currentFragmentSize = minFragmentSize + (i < remainder ? 1 : 0);

                fragments.Add(message.Substring(currentIndex, currentFragmentSize));

                currentIndex += currentFragmentSize;
            }

            return fragments;
        }
    }
}
