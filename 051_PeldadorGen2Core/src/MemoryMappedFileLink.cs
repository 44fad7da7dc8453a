/*
 * Implements a two-way message queue between two processes over a named memory-mapped file,
 * guarded by a named mutex that both sides open by the same id. The file holds two equal regions:
 * the master process writes the first and the other process writes the second. Each region is a
 * 4-byte message count followed by fixed-length rows, and each row holds a 4-byte length prefix
 * and the encoded message. Open maps or creates the file, picks the regions by role, clears the
 * inbound count and starts a one-shot timer that polls that count and raises DataReceived; Read
 * pops one message at a time and Write appends to the outbound region. Every public call takes the
 * mutex and each helper takes it again, which works because a Mutex can be re-acquired by the
 * thread holding it as long as each WaitOne is matched by a ReleaseMutex.
 */
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Peldador.Gen2.Core
{
    /// <summary>
    /// MemoryMappedFileLink.
    /// </summary>
    internal abstract class MemoryMappedFileLink : IMMFLinkLayer
    {
        /// <inheritdoc/>
        public event EventHandler DataReceived;
        /// <inheritdoc/>
        public event EventHandler DataSent;

        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MemoryMappedFile m_memoryMappedFile;
        private Mutex m_mutex;
        /// <summary>
        /// Read and written only while holding the mutex; the timer callback checks it to decide
        /// whether to poll and whether to re-arm itself.
        /// </summary>
        private bool m_isOpen;
        private bool m_disposedValue;
        /// <summary>
        /// One-shot timer: it is created stopped, started by Open with due time 0 and re-armed at
        /// the end of each tick, so ticks never overlap.
        /// </summary>
        private Timer m_timer;

        /// <summary>
        /// Byte offsets of the region this process appends to and the region it consumes from; Open
        /// sets them from m_isMasterProcess, one to 0 and the other to
        /// m_startingOffsetSlaveProcess.
        /// </summary>
        private int m_startingOffsetForWriting;
        private int m_startingOffsetForReading;

        private readonly string m_mutexId;
        private readonly string m_fileName;
        private readonly bool m_isMasterProcess;

        private readonly MessageEncodingType m_messageEncodingType;

        // Memory-mapped file metadata
        private readonly int m_maxRowsNumber;
        private readonly int m_rowLength;
        private readonly int m_maxMessageLength;
        private readonly int m_fileSize;

        // Constants
        private const int MESSAGE_HEADER_LENGTH = 4;                                // bytes
        private const int MESSAGES_NUMBER_INFO_LENGTH = 4;                          // bytes
        private const int STARTING_OFFSET_MASTER_PROCESS = 0;                       // bytes
        /// <summary>
        /// Start of the second region, equal to the size of one region (count field plus all rows);
        /// it is computed in the constructor because it depends on the row settings.
        /// </summary>
        private readonly int m_startingOffsetSlaveProcess;
        private const int POLLING_INTERVAL = 50;                                    // milliseconds
        /// <summary>
        /// Write gives up after this many full-queue checks and sleeps POLLING_INTERVAL before each
        /// retry, so it waits about 200 ms in all before the data is dropped.
        /// </summary>
        private const int MAX_WRITING_ATTEMPTS_NUMBER = 5;

        /// <summary>
        /// Converts a string to a byte array depending on the message encoding type.
        /// </summary>
        /// <param name="data">The string to convert.</param>
        /// <returns>A byte array containing the binary representation of the string.</returns>
        protected abstract byte[] GetBytes(string data);
        /// <summary>
        /// Converts a byte array into a string depending on the message encoding type.
        /// </summary>
        /// <param name="data">The bytes arrays to convert.</param>
        /// <returns>A string that contains the converted representation of the array.</returns>
        protected abstract string GetString(byte[] data);

        /// <summary>
        /// Validates the layout settings, derives the region sizes and gets a handle to the named
        /// mutex; the file itself is not mapped until Open.
        /// </summary>
        protected MemoryMappedFileLink(string fileName, string mutexId, bool isMasterProcess, int maxRowsNumber, int rowLength, MessageEncodingType messageEncodingType)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name cannot be null or empty", nameof(fileName));
            }

            if (string.IsNullOrEmpty(mutexId))
            {
                throw new ArgumentException("Mutex id cannot be null or empty", nameof(mutexId));
            }

            if (maxRowsNumber <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxRowsNumber), "Max rows number must be greater than zero");
            }

            // A row must hold the 4-byte length prefix plus at least one payload byte, so 5 is the
            // smallest rowLength accepted.
            if (rowLength <= MESSAGE_HEADER_LENGTH)
            {
                throw new ArgumentOutOfRangeException(nameof(rowLength), $"Row length must be greater than {MESSAGE_HEADER_LENGTH} bytes");
            }

            if (messageEncodingType == MessageEncodingType.None)
            {
                throw new ArgumentException($"Invalid message encoding type: {messageEncodingType}", nameof(messageEncodingType));
            }

            m_fileName = fileName;
            m_mutexId = mutexId;
            m_isMasterProcess = isMasterProcess;

            m_maxRowsNumber = maxRowsNumber;
            m_rowLength = rowLength;
            m_messageEncodingType = messageEncodingType;

            // With maxRowsNumber 10 and rowLength 256, messages may be up to 252 bytes, each
            // region is 4 + 2560 = 2564 bytes, the second region starts at 2564 and the file is
            // 5128 bytes.
            m_maxMessageLength = m_rowLength - MESSAGE_HEADER_LENGTH;
            m_fileSize = (MESSAGES_NUMBER_INFO_LENGTH + (m_maxRowsNumber * m_rowLength)) * 2;
            m_startingOffsetSlaveProcess = MESSAGES_NUMBER_INFO_LENGTH + (m_maxRowsNumber * m_rowLength);

            // Mutex
            try
            {
                // Both processes use the same id, so whichever starts second opens the mutex the
                // first one created.
                m_mutex = Mutex.OpenExisting(m_mutexId);
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                m_log.Info($"Mutex with id {m_mutexId} doesn't exist. Create a new one.", ex);

                bool mutexCreated;
                m_mutex = new Mutex(false, m_mutexId, out mutexCreated);

                // In this branch the mutex gets a rule granting full control to the world SID, so
                // processes running under other accounts can open it with OpenExisting.
                var allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                var securitySettings = new MutexSecurity();
                securitySettings.AddAccessRule(allowEveryoneRule);
                ThreadingAclExtensions.SetAccessControl(m_mutex, securitySettings);
            }

            // Timer
            m_timer = new Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <inheritdoc/>
        public bool IsOpen
        {
            get { return m_isOpen; }
        }

        /// <inheritdoc/>
        public int MaxMessageLength
        {
            get { return m_maxMessageLength; }
        }

        /// <inheritdoc/>
        public MessageEncodingType MessageEncodingType
        {
            get { return m_messageEncodingType; }
        }

        /// <summary>
        /// Overwrites the 4-byte count at the start of a region; a view size of 0 maps from the
        /// offset to the end of the file.
        /// </summary>
        private void WriteMessagesNumber(int messagesNumber, int writingOffset)
        {
            m_mutex.WaitOne();
            try
            {
                using (var viewStream = m_memoryMappedFile.CreateViewStream(writingOffset, 0, MemoryMappedFileAccess.Write))
                using (var writer = new BinaryWriter(viewStream))
                {
                    writer.Write(messagesNumber);
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes one row as an Int32 byte length followed by the encoded bytes; leftover bytes
        /// from an older, longer message in the row are not cleared, and readers take only the
        /// prefixed number of bytes. Callers check the length against m_maxMessageLength first, as
        /// Write does.
        /// </summary>
        private void WriteMessage(string message, int writingOffset)
        {
            m_mutex.WaitOne();
            try
            {
                using (var viewStream = m_memoryMappedFile.CreateViewStream(writingOffset, 0, MemoryMappedFileAccess.Write))
                {
                    var data = GetBytes(message);
                    using (var writer = new BinaryWriter(viewStream))
                    {
                        writer.Write(data.Length);
                        writer.Write(data);
                    }
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns the raw count of a region without a range check; Read and Write validate it
        /// against 0..m_maxRowsNumber.
        /// </summary>
        private int ReadMessagesNumber(int readingOffset)
        {
            m_mutex.WaitOne();
            try
            {
                int messagesNumber;
                using (var viewStream = m_memoryMappedFile.CreateViewStream(readingOffset, 0, MemoryMappedFileAccess.Read))
                using (var reader = new BinaryReader(viewStream))
                {
                    messagesNumber = reader.ReadInt32();
                }

                return messagesNumber;
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        private string ReadMessage(int readingOffset)
        {
            m_mutex.WaitOne();
            try
            {
                string message = string.Empty;
                using (var viewStream = m_memoryMappedFile.CreateViewStream(readingOffset, 0, MemoryMappedFileAccess.Read))
                using (var reader = new BinaryReader(viewStream))
                {
                    var len = reader.ReadInt32();
                    // Rejects a prefix outside 0..m_maxMessageLength, which points to a corrupted
                    // or differently laid out file; the exception makes Read close the link.
                    if (len < 0 || len > m_maxMessageLength)
                    {
                        throw new InvalidDataException($"MMFLink: invalid message length {len}");
                    }

                    var data = reader.ReadBytes(len);

                    message = GetString(data);
                }

                return message;
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Timer tick: checks under the mutex whether the inbound region holds messages, raises
        /// DataReceived outside the lock if so, then re-arms the one-shot timer while the link is
        /// still open. Exceptions are logged and never leave the callback.
        /// </summary>
        private void OnTimerElapsed(object state)
        {
            var sw = Stopwatch.StartNew();
            int remainingMsgsNumber = 0;
            try
            {
                m_mutex.WaitOne();
                // Close may run on another thread; checking m_isOpen under the mutex keeps the
                // tick from reading a disposed file.
                if (m_isOpen)
                {
                    remainingMsgsNumber = ReadMessagesNumber(m_startingOffsetForReading);
                }
            }
            catch (Exception e)
            {
                m_log.Error("MMFLink error", e);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }

            // Fire event
            try
            {
                // Handlers run on the timer thread and the next poll is not scheduled until they
                // return, so their run time is part of the elapsed value below.
                if (remainingMsgsNumber > 0)
                {
                    DataReceived?.Invoke(this, EventArgs.Empty);
                }

                // Restart timer
                try
                {
                    m_mutex.WaitOne();
                    if (m_isOpen)
                    {
                        sw.Stop();
                        var elapsed = (int)sw.ElapsedMilliseconds;
                        // Keeps ticks about POLLING_INTERVAL apart from start to start: a tick
                        // that took 12 ms re-arms after 38 ms, while one that took 70 ms gives -20
                        // and falls back to 10 ms.
                        var newRestartTime = POLLING_INTERVAL - elapsed;
                        if (newRestartTime < 0)
                        {
                            newRestartTime = POLLING_INTERVAL / 5;
                        }

                        // A period of Infinite keeps the timer one-shot, so a slow tick cannot
                        // overlap the next one.
                        m_timer.Change(newRestartTime, Timeout.Infinite);
                    }
                }
                finally
                {
                    m_mutex.ReleaseMutex();
                }
            }
            catch (Exception e)
            {
                m_log.Error("MMFLink error", e);
            }
        }

        /// <inheritdoc/>
        public void Close()
        {
            try
            {
                try
                {
                    // An AbandonedMutexException means the previous holder ended without
                    // releasing; the wait still grants ownership, so the release in finally stays
                    // balanced and closing goes on.
                    m_mutex.WaitOne();
                }
                catch (AbandonedMutexException ex)
                {
                    m_log.Warn($"MMFLink error", ex);
                }

                if (m_isOpen)
                {
                    // The timer is stopped first; a tick already waiting on the mutex then sees
                    // m_isOpen false and neither reads nor re-arms.
                    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_memoryMappedFile?.Dispose();

                    m_isOpen = false;
                    m_log.Info("MMFLink closed");
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <inheritdoc/>
        public void Open()
        {
            try
            {
                m_mutex.WaitOne();
                if (m_isOpen)
                {
                    throw new InvalidOperationException("MMFLink already open");
                }

                // Open/Create memory-mapped file
                try
                {
                    // The first process to open creates the file with m_fileSize; the second maps
                    // the existing one by name.
                    m_memoryMappedFile = MemoryMappedFile.OpenExisting(m_fileName, MemoryMappedFileRights.FullControl);
                }
                catch (FileNotFoundException ex)
                {
                    m_log.Info($"Memory-mapped file {m_fileName} doesn't exist. Create a new one.", ex);
                    m_memoryMappedFile = MemoryMappedFile.CreateNew(m_fileName, m_fileSize, MemoryMappedFileAccess.ReadWrite);
                }

                // Set writing and reading offsets
                if (m_isMasterProcess)
                {
                    // The master writes the first region and reads the second, and the other
                    // process does the reverse, so each side's outbound queue is the peer's
                    // inbound queue.
                    m_startingOffsetForWriting = STARTING_OFFSET_MASTER_PROCESS;
                    m_startingOffsetForReading = m_startingOffsetSlaveProcess;
                }
                else
                {
                    m_startingOffsetForWriting = m_startingOffsetSlaveProcess;
                    m_startingOffsetForReading = STARTING_OFFSET_MASTER_PROCESS;
                }

                m_isOpen = true;
                m_log.Info("MMFLink open");

                // Resets the inbound count to 0, dropping anything the peer queued before this
                // side opened, then starts polling at once.
                WriteMessagesNumber(0, m_startingOffsetForReading);
                m_timer.Change(0, Timeout.Infinite);
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including mapping errors, closes the link before being
                // wrapped; Close re-takes the mutex this thread already holds.
                m_log.Error("MMFLink error", e);
                Close();
                throw new DeviceConnectionException("MMFLink: error opening link", e, true);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <inheritdoc/>
        public ICollection<string> Read()
        {
            // Returns at most one message per call: the oldest one in the inbound region, or an
            // empty list when the count is 0.
            try
            {
                m_mutex.WaitOne();
                if (!m_isOpen)
                {
                    throw new InvalidOperationException("MMFLink not open");
                }

                // Read data
                ICollection<string> data = new List<string>();

                var messagesNumber = ReadMessagesNumber(m_startingOffsetForReading);
                // A count outside 0..m_maxRowsNumber can only come from a corrupted region and is
                // treated as a link error.
                if (messagesNumber < 0 || messagesNumber > m_maxRowsNumber)
                {
                    throw new InvalidDataException($"MMFLink: invalid messages number {messagesNumber}");
                }

                if (messagesNumber > 0)
                {
                    // Read the first message
                    string firstMessage = ReadMessage(m_startingOffsetForReading + MESSAGES_NUMBER_INFO_LENGTH);
                    if (string.Equals(firstMessage, "\n", StringComparison.Ordinal))
                    {
                        m_log.Debug($"Link read: <newline>");
                    }
                    else
                    {
                        m_log.Debug($"Link read: {firstMessage}");
                    }

                    data.Add(firstMessage);

                    // Shift the remaining bytes
                    for (int i = 0; i < messagesNumber - 1; i++)
                    {
                        // Moves every remaining row one slot toward the front so the next message
                        // is always in row 0; with a count of 3, row 1 goes to row 0 and row 2 to
                        // row 1, and the count becomes 2. The peer cannot append meanwhile because
                        // the mutex stays held.
                        var curMsg = ReadMessage(m_startingOffsetForReading + MESSAGES_NUMBER_INFO_LENGTH + (m_rowLength * (i + 1)));
                        WriteMessage(curMsg, m_startingOffsetForReading + MESSAGES_NUMBER_INFO_LENGTH + (m_rowLength * i));
                    }

                    // Update the messages number
                    WriteMessagesNumber(messagesNumber - 1, m_startingOffsetForReading);
                }

                return data;
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (Exception e)
            {
                m_log.Error("MMFLink error", e);
                // On bad data or an I/O failure the link is closed, so later calls raise
                // InvalidOperationException until Open is called again.
                Close();
                throw new DeviceConnectionException("MMFLink: error reading data", e, true);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <inheritdoc/>
        public void Write(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException($"MMFLink: {nameof(data)} cannot be null or empty", nameof(data));
            }

            // The limit applies to the encoded bytes, so a multi-byte encoding can reject a string
            // with fewer than MaxMessageLength characters.
            if (GetBytes(data).Length > m_maxMessageLength)
            {
                throw new ArgumentException($"MMFLink: {nameof(data)} exceeds {m_maxMessageLength} bytes", nameof(data));
            }

            int writingAttempt = 0;
            while (true)
            {
                try
                {
                    // The sleep comes before the mutex is taken, so the peer can drain its queue
                    // during it.
                    if (writingAttempt > 0)
                    {
                        // Wait to see if the other process reads
                        Thread.Sleep(POLLING_INTERVAL);
                    }

                    m_mutex.WaitOne();
                    if (!m_isOpen)
                    {
                        throw new InvalidOperationException("MMFLink not open");
                    }

                    var messagesNumber = ReadMessagesNumber(m_startingOffsetForWriting);
                    if (messagesNumber < 0 || messagesNumber > m_maxRowsNumber)
                    {
                        throw new InvalidDataException($"MMFLink: invalid messages number {messagesNumber}");
                    }

                    if (messagesNumber < m_maxRowsNumber) // There's some space left
                    {
                        // Appends at row index messagesNumber: with 2 queued and rowLength 256 the
                        // message goes to region offset 4 + 512 = 516; the count is raised only
                        // afterwards, so the peer's poll never sees a half-written row.
                        WriteMessage(data, m_startingOffsetForWriting + MESSAGES_NUMBER_INFO_LENGTH + (messagesNumber * m_rowLength));
                        if (string.Equals(data, "\n", StringComparison.Ordinal))
                        {
                            m_log.Debug($"Link wrote: <newline>");
                        }
                        else
                        {
                            m_log.Debug($"Link wrote: {data}");
                        }

                        WriteMessagesNumber(messagesNumber + 1, m_startingOffsetForWriting);
                        // DataSent is raised while this thread still holds the mutex.
                        DataSent?.Invoke(this, EventArgs.Empty);

                        break;
                    }
                    else // No space left
                    {
                        writingAttempt++;
                        m_log.Warn($"MMFLink: writing attempt number {writingAttempt} failed. Data to be written: {data}");

                        // On the fifth full check the generic exception falls into the catch
                        // below, which closes the link and rethrows it wrapped.
                        if (writingAttempt == MAX_WRITING_ATTEMPTS_NUMBER)
                        {
                            throw new Exception($"MMFLink data lost: error trying to write data for {MAX_WRITING_ATTEMPTS_NUMBER} attempts");
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    m_log.Error("MMFLink error", e);
                    Close();
                    throw new DeviceConnectionException("MMFLink: error writing data", e, true);
                }
                finally
                {
                    // Runs on every pass, including break and each retry, so the mutex is never
                    // held across the sleep.
                    m_mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Closes an open link, stops the timer and waits for its callback to finish, then releases
        /// this process's mutex handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    if (m_isOpen)
                    {
                        Close();
                    }

                    // The timer is disposed first and any running tick is awaited, since ticks use the mutex.
                    using (var timerDisposed = new ManualResetEvent(false))
                    {
                        // The event is signalled only when Dispose returns true, so the wait is
                        // skipped otherwise to avoid blocking.
                        if (m_timer.Dispose(timerDisposed))
                        {
                            timerDisposed.WaitOne();
                        }
                    }

                    m_mutex.Dispose();
                }

                m_disposedValue = true;
                m_log.Info($"MemoryMappedFileLink disposed");
            }
        }

        /// <summary>
        /// A second call does nothing because m_disposedValue is already set.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
