/*
 * Wraps a System.IO.Ports.SerialPort at fixed settings (115200 baud, 8 data bits, no parity, one
 * stop bit) behind a link-layer interface that exchanges newline-terminated text lines. Open
 * creates and opens the port, then forwards the port's DataReceived event as a plain EventHandler
 * so a listener can call Read to drain complete lines. Write sends one line and raises DataSent.
 * Every member that touches the port takes the same lock object, and Read and Write throw
 * InvalidOperationException until Open has succeeded. A successful Close, which Dispose also
 * calls, clears the port so Open can be called again.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using log4net;

namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Virtual COM/Serial Port communication link<br />
    /// Used for connection to virtual devices through emulated links, wired links (e.g. USB link) or wireless links (e.g. BThe link)
    /// </summary>
    class VirtualCOMLink : Peldador.Gen2.Core.Interfaces.ILinkLayer, IDisposable
    {
        /// <summary>
        /// VirtualCOMLink class constructor
        /// </summary>
        /// <param name="portName">Name of serial/COM port</param>
        internal VirtualCOMLink(string portName)
        {
            if (String.IsNullOrEmpty(portName))
            {
                throw new ArgumentException("Serial port name cannot be null or empty", "portName");
            }

            // The pattern is case-sensitive and needs "COM" plus a number with no leading zero, so
            // "COM3" and "COM12" pass while "COM0", "COM03" and "com3" are rejected.
            Regex regex = new Regex(@"^COM([1-9][0-9]*)$");
            if(!regex.IsMatch(portName))
            {
                throw new ArgumentException("Invalid serial port name: " + portName, "portName");
            }

            m_portName = portName;
            m_lock = new Object();
        }

        /// <summary>
        /// Check if the serial port is open
        /// </summary>
        /// <returns><value>true</value> if serial port is open, otherwise <value>false</value></returns>
        public bool IsOpen
        {
            get
            {
                // Taking the lock keeps this from reading m_port while Close is disposing and
                // clearing it on another thread.
                lock (m_lock)
                {
                    if (m_port == null)
                    {
                        return false;
                    }

                    return m_port.IsOpen;
                }
            }
        }

        /// <summary>
        /// Data received event handler
        /// </summary>
        public event EventHandler DataReceived;

        /// <summary>
        /// Data sent event handler - data is not guaranteed to have actually transmitted
        /// </summary>
        public event EventHandler DataSent;

        /// <summary>
        /// m_port is null before Open and after a successful Close, and every member treats null as
        /// "not open".
        /// </summary>
        private string m_portName;
        private SerialPort m_port;
        private object m_lock;

        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Closes the serial port
        /// </summary>
        public void Close()
        {
            lock (m_lock)
            {
                try
                {
                    if (m_port != null)
                    {
                        m_port.Close();
                        // Detaching here means listeners get no further DataReceived events once
                        // the port is closed.
                        m_port.DataReceived -= OnDataReceived;   
                        m_port.Dispose();
                        // Clearing the field makes IsOpen report false and lets a later Open
                        // create a fresh port.
                        m_port = null;
                        m_log.Info("VirtualCOMLink closed");
                    }
                }
                catch (Exception ex)
                {
                    // On failure the handler is still detached, but m_port stays set, so Open
                    // keeps reporting the port as already open.
                    if (m_port != null)
                    {
                        m_port.DataReceived -= OnDataReceived;
                    }

                    m_log.Error("VirtualCOMLink: error while closing link", ex);
                }
            }
        }

        /// <summary>
        /// Opens the serial port
        /// </summary>
        public void Open()
        {
            lock (m_lock)
            {
                // A second Open is refused while any port object is held, whatever that port's own
                // IsOpen says.
                if (m_port != null)
                {
                    throw new InvalidOperationException("Serial port already open");
                }

                try
                {
                    m_port = new SerialPort(m_portName, 115200, Parity.None, 8, StopBits.One);

                    // The 500 ms timeouts bound how long ReadLine and WriteLine can block while
                    // the lock is held.
                    m_port.ReadTimeout = 500;
                    m_port.WriteTimeout = 500;
                    m_port.ReadBufferSize = 65536;
                    m_port.WriteBufferSize = 65536;

                    m_port.Open();

                    // Discarding right after opening drops any bytes already waiting in the driver
                    // buffers before this link starts reading.
                    m_port.DiscardInBuffer();
                    m_port.DiscardOutBuffer();

                }
                catch (Exception e)
                {
                    m_log.Error("VirtualCOMLink error", e);
                    throw new Exceptions.DeviceConnectionException("VirtualCOMLink: error while opening link", e, true);
                }

                m_log.Info("VirtualCOMLink open");
                // Subscribing only after a successful open means handlers never fire for a port
                // that failed to open.
                m_port.DataReceived += OnDataReceived;
            }
        }
        
        /// <summary>
        /// Attempts to receive all messages available on the link
        /// </summary>
        /// <returns>Collection of strings containing message text read</returns>
        public ICollection<string> Read()
        {
            lock (m_lock)
            {
                if (m_port == null)
                {
                    throw new InvalidOperationException("Serial port not open");
                }

                try
                {
                    // ReadLine strips the port's NewLine, so incoming "OK\nREADY\n" comes back as
                    // the two strings "OK" and "READY". The whole loop runs under the lock, so a
                    // concurrent Write waits until reading ends.
                    ICollection<string> readBuffer = new List<string>();

                    // A timeout on a line still missing its NewLine is logged and ends the loop;
                    // the remaining bytes are left for a later Read.
                    while (m_port.BytesToRead > 0)
                    {
                        try
                        {
                            string readData = m_port.ReadLine();
                            m_log.Debug("Link read: " + readData);
                            readBuffer.Add(readData);
                        }
                        catch (TimeoutException e)
                        {
                            m_log.Warn("VirtualCOMLink: serial port timeout while reading up to the NewLine value", e);
                            break;
                        }
                    }

                    // An empty collection is returned rather than thrown, so callers must accept
                    // zero lines.
                    if (readBuffer.Count == 0)
                    {
                        m_log.Warn("VirtualCOMLink: DataReceived triggered with empty input buffer");
                    }

                    return readBuffer;
                }
                catch (Exception e)
                {
                    m_log.Error("VirtualCOMLink error", e);
                    throw new Exceptions.DeviceConnectionException("VirtualCOMLink: error reading data", e, true);
                }
            }
        }

        /// <summary>
        /// Write data to the serial port
        /// </summary>
        /// <param name="data">String of data to write</param>
        public void Write(string data)
        {
            // Validation happens before taking the lock, so bad input fails at once without
            // waiting on other threads.
            if (String.IsNullOrEmpty(data))
            {
                throw new ArgumentException("VirtualCOMLink: data cannot be null or empty", "data");
            }

            lock (m_lock)
            {
                if (m_port == null)
                {
                    throw new InvalidOperationException("Serial port not open");
                }

                try
                {
                    // WriteLine appends the port's NewLine, so callers pass the message without a
                    // terminator; with the default NewLine, "PING" goes out as "PING\n".
                    m_port.WriteLine(data);
                    m_log.Debug("Link wrote: " + data);
                        
                    // DataSent is raised on the writing thread while the lock is held, and any
                    // exception from a handler is caught below and reported as a write error.
                    DataSent?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    m_log.Error("VirtualCOMLink error", e);
                    throw new Exceptions.DeviceConnectionException("VirtualCOMLink: error writing data", e, true);
                }
            }
        }

        /// <summary>
        /// This runs on the SerialPort's event thread without taking m_lock. It passes this link as
        /// sender and drops the serial event arguments, so listeners learn only that data arrived
        /// and must call Read to get it.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, EventArgs.Empty);
        }


        #region IDisposable Support
        private bool m_disposedValue;

        /// <summary>
        /// Only the disposing path closes the port. m_disposedValue is set on the first call, so
        /// later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    Close();
                }

                m_disposedValue = true;

                m_log.Info("VirtualCOMLink disposed");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
