using Peldador.Gen2.Core.Interfaces;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace Peldador.Gen2.Core
{
    /// <summary>
    /// This class contains methods to log RTT data, along with Gen2.Core and FW version running.  Data is stored inside .csv file
    /// </summary>
    internal class RTTLogger<TCommandType> : IDisposable
    {
        #region Variables
        private const int BUFFER_SIZE = 50;
        private const string FOLDER_NAME = "Gen2RTTDataCollection";
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private IDevice m_device;
        private IRTTCollector<TCommandType> m_rttCollector;
        private CircularBuffer<Gen2.Core.EventArgTypes.RTTDataAvailableEventArgs<TCommandType>> m_RTTDataBuffer;

        private AutoResetEvent m_autoResetEvent;
        private string m_folderPath;
        private string m_filePath;
        private Tuple<int, int, int, string, int, string, bool, Tuple<bool>> m_gen2CoreRev;
        private bool m_disposedValue = false;
        private volatile bool m_stopWriter = false;
        #endregion Variables

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">IDevice instance of the connected device</param>
        /// <param name="rttCollector">IRTTCollector instance providing the RTT data</param>
        internal RTTLogger(IDevice device, IRTTCollector<TCommandType> rttCollector)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device", "Device cannot be null");
            }
            if (rttCollector == null)
            {
                throw new ArgumentNullException("rttCollector", "RTT collector cannot be null");
            }
            m_device = device;
            m_rttCollector = rttCollector;

            try
            {
                //Data source (local machine)
                m_folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Peldador", FOLDER_NAME);
                if (!Directory.Exists(m_folderPath))
                {
                    Directory.CreateDirectory(m_folderPath);
                }

                //File name
                String filename = "RTTDataCollection_" + DateTime.Now.ToString("yyyyMMdd_HHmm", CultureInfo.InvariantCulture)  + ".csv";
                m_filePath = Path.Combine(m_folderPath, filename);
                // The header is appended before the writer task starts, so it comes ahead of every
                // data row from this logger.
                InitializeCsvHeader();

                //Gen2.Core version
                var assembly = Assembly.GetExecutingAssembly();
                string productVersion = FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
                var titleAttribute = (AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute));
                //Example for gen2.core newlabel commit aka master
                //productVersion, "0.0.0-462-g90467734ab"
                //titleAttribute.Product, "Peldador.Gen2.Core"
                //Example for gen2.core newlabel commit aka master with dirty
                //productVersion, "0.0.0-462-g90467734ab-dirty"
                //titleAttribute.Product, "Peldador.Gen2.Core"
                //Example for release in jenkins, aka tag
                //productVersion, "5.21.3"
                //titleAttribute.Product, "Peldador.Gen2.Core"
                //Example for gen2.core newlabel commit aka master with jenkins(debug mode)
                //productVersion, "0.0.0-4662-g09640ae02ad"
                //titleAttribute.Product, "Peldador.Gen2.Core-debug"
                m_gen2CoreRev = RetrieveGen2CoreVersion(productVersion, titleAttribute.Product);

                //Initialize buffer and start reading
                m_RTTDataBuffer = new CircularBuffer<Gen2.Core.EventArgTypes.RTTDataAvailableEventArgs<TCommandType>>(BUFFER_SIZE);
                // Overrun exceptions are turned off so a burst larger than BUFFER_SIZE does not
                // throw inside the event handler.
                m_RTTDataBuffer.ThrowOnBufferOverrun = false;

                m_autoResetEvent = new AutoResetEvent(false);
                // The writer runs until the logger is disposed; it blocks on the event and ends
                // when Dispose signals it.
                Task.Factory.StartNew(WriteLogFile, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                // The handler is attached last, after the buffer and the event exist, so an early
                // event cannot reach null fields.
                m_rttCollector.RTTDataAvailable += OnRTTDataAvailable;

            }
            catch(Exception ex) {
                m_log.Error("RTTLogger initialization failed", ex);    
            }
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Handles RTTCollector's RTT Data event
        /// </summary>
        /// <param name="sender">IRTTDataCollector instance that raised the event</param>
        /// <param name="e">RTTDataAvailableEventArgs instance containing the connected device's RTT Data</param>
        void OnRTTDataAvailable(object sender, Gen2.Core.EventArgTypes.RTTDataAvailableEventArgs<TCommandType> e)
        {
            m_RTTDataBuffer.Insert(e);
            // Wakes the writer; several Sets before it wakes count as a single signal, which the
            // drain loop covers.
            m_autoResetEvent.Set();
        }

        /// <summary>
        /// Record file management
        /// </summary>
        void WriteLogFile() {
            StringBuilder record = new StringBuilder(200);
            while (true)
            {
                try
                {
                    m_autoResetEvent.WaitOne();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                // The wait only signals that something arrived; this loop drains everything
                // buffered, so several events raised before the writer wakes are written in one
                // pass.
                while (m_RTTDataBuffer.ElementsCount > 0)   //the buffer can have been reset by a larger batch reception
                {
                    Gen2.Core.EventArgTypes.RTTDataAvailableEventArgs<TCommandType> rttData = null;
                    try
                    {
                        rttData = m_RTTDataBuffer.PeekNext();
                        // Peek and remove are separate calls, so an item is taken off the buffer
                        // only once it has been read.
                        m_RTTDataBuffer.Remove(1);
                    }
                    catch (InvalidOperationException ex)
                    {
                        m_log.Warn("No more elements to peek", ex);
                        // The buffer emptied between the count check and the peek, so stop
                        // draining and write what has been collected so far.
                        break;
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        m_log.Error("Cannot remove elements from the buffer", ex);
                        // Leaving the method ends the writer task; no more records are written for
                        // the life of this logger.
                        return;
                    }

                    try
                    {
                        record.Append("DataValue,");

                        //if serial number is not shown it means the .Connect() method has not been called;
                        string serialNumber = "-";
                        // An empty serial number is written as "-", so every row keeps the same
                        // number of columns.
                        if (!string.IsNullOrEmpty(m_device.SerialNumber))
                        {
                            serialNumber = m_device.SerialNumber;
                        }
                        // IsSimulator sees the "-" placeholder, which never contains "SIM", so an
                        // unconnected device is logged as not a simulator.
                        record.Append(string.Format("{0},{1},", serialNumber, IsSimulator(serialNumber)));

                        if (m_device.FirmwareVersion != null)
                        {
                            record.Append(string.Format("{0},{1},{2},'{3}',", m_device.FirmwareVersion.Major, m_device.FirmwareVersion.Minor, m_device.FirmwareVersion.Patch, m_device.FirmwareVersion.Tag));
                        }
                        else
                        {
                            // Four placeholders keep the fw_major, fw_minor, fw_patch and fw_tag
                            // columns aligned when no firmware version is known.
                            record.Append("-,-,-,-,");
                        }
                        // String fields are wrapped in single quotes so that values such as a hash
                        // or a tag stay readable text in the CSV.
                        record.Append(string.Format("{0},{1},{2},'{3}',{4},'{5}',{6},{7},", m_gen2CoreRev.Item1, m_gen2CoreRev.Item2, m_gen2CoreRev.Item3, m_gen2CoreRev.Item4, m_gen2CoreRev.Item5, m_gen2CoreRev.Item6, m_gen2CoreRev.Item7, m_gen2CoreRev.Rest.Item1));

                        //data 
                        record.Append(string.Format("{0},{1}\n", rttData.Command, rttData.RTT));
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        m_log.Error("Record created exceeds the expected length", ex);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure while building a record ends the writer task.
                        m_log.Error("Unexpected error, data collection interrupted", ex);
                        return;
                    }
                }

                //write record to log file
                try
                {
                    // Records are batched in the builder and appended once per wake-up, which
                    // keeps file opens to one per batch.
                    if (record.Length > 0)
                    {
                        File.AppendAllText(m_filePath, record.ToString());
                        record.Clear();
                    }
                }
                catch (Exception ex)
                {
                    m_log.Error("Error writing record to file, data collection interrupted", ex);
                    // A failed write leaves the loop, which ends the writer task; later events
                    // still fill the buffer but are not written.
                    break;
                }

                // Checked after the drain, so records buffered before Dispose are still written.
                if (m_stopWriter)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Retrieves Gen2.Core Git version and information by parsing the strings in the input
        /// </summary>
        /// <param name="productVersion">Product version of the assembly</param>
        /// <param name="productName">Product name of the assembly</param>
        /// <returns>a tuple with major, minor, patch, preRelease, commitNr, gitHash, isDirty and debug</returns>
        Tuple<int, int, int, string, int, string, bool, Tuple<bool>> RetrieveGen2CoreVersion(string productVersion, string productName)
        {
            // The dirty check is a plain substring search over the whole version string, not just
            // its last part.
            bool isDirty = productVersion.Contains("dirty");
            // Debug builds are told apart only by the product name ending in "-debug", not by the
            // version string.
            bool debug = Regex.IsMatch(productName, @"-debug$");

            string[] productVersionArray = productVersion.Split('-');
            // The first dash-separated part must hold three dot-separated integers, or Parse
            // throws and the constructor's catch logs the failure.
            string[] semanticVersionArray = productVersionArray[0].Split('.');
            int sdkMajor = Int32.Parse(semanticVersionArray[0], CultureInfo.InvariantCulture);
            int sdkMinor = Int32.Parse(semanticVersionArray[1], CultureInfo.InvariantCulture);
            int sdkPatch = Int32.Parse(semanticVersionArray[2], CultureInfo.InvariantCulture);

            String sdkPreRelease = string.Empty;
            int commitNr;
            String gitHash;
            // Four parts (five with a trailing "dirty") means a pre-release label sits between the
            // version and the commit count, e.g. "1.2.3-rc1-10-gabc" gives preRelease "rc1",
            // commitNr 10, hash "gabc".
            if ((!isDirty && productVersionArray.Length == 4) || (isDirty && productVersionArray.Length == 5))
            {
                sdkPreRelease = productVersionArray[1];
                commitNr = Int32.Parse(productVersionArray[2], CultureInfo.InvariantCulture);
                gitHash = productVersionArray[3];
            }
            else if (productVersionArray.Length >= 3)
            {
                commitNr = Int32.Parse(productVersionArray[1], CultureInfo.InvariantCulture);
                gitHash = productVersionArray[2];

            }
            else
            {
                commitNr = 0;
                gitHash = string.Empty;
            }

            return new Tuple<int, int, int, string, int, string, bool, Tuple<bool>>(sdkMajor, sdkMinor, sdkPatch, sdkPreRelease, commitNr, gitHash, isDirty, new Tuple<bool>(debug));
        }

        /// <summary>
        /// Retrieves whether or not the device is a simulator or not by identifying SIM in the serial number.
        /// </summary>
        /// <param name="serialNumber">serialNumber of the simulator</param>
        /// <returns>true if SIM does appear in the serialNumber</returns>
        private bool IsSimulator(string serialNumber)
        {
            return serialNumber.Contains("SIM");
        }


        /// <summary>
        /// Initializes a csv file with the apropiate headers
        /// </summary>

        void InitializeCsvHeader()
        {
            // This header has 17 columns, matching the 17 comma-separated fields of each data row.
            string headers = "DataName, SerialNumber, IsSimulator, fw_major, fw_minor, fw_patch, fw_tag, SDK_major, SDK_minor, SDK_patch, SDK_preRelease, commitNr, commitHash, IsDirty, Debug, Cmd, RTT\n";
            try
            {
                File.AppendAllText(m_filePath, headers);

            }
            catch (Exception ex)
            {
                m_log.Error("Error writing RTT data records to file", ex);
            }
        }
        #endregion Methods

        #region IDisposable
        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribing stops new records from arriving.
                    m_rttCollector.RTTDataAvailable -= OnRTTDataAvailable;
                    m_stopWriter = true;
                    if (m_autoResetEvent != null)
                    {
                        m_autoResetEvent.Set();
                        m_autoResetEvent.Dispose();
                    }
                }
                m_disposedValue = true;
                m_log.Info("RTTLogger disposed");
            }
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
