using System;
using System.Globalization;
using System.Reflection;
using log4net;
using Peldador.Gen2.Core;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.USBDeviceDetectionStrategies;
using Peldador.Gen2.PortableMEA.Detector;
using System.Collections.Generic;

namespace Peldador.Gen2.PortableMEA.Detector
{
	/// <summary>
    /// Determines how the Portable MEA USB device will be detected with the DeviceDetection framework. It will provide access to the unique serial number and the hardware API version.
    /// </summary>
    /// <seealso cref="BaseUSBDeviceDetectionStrategy" />
	internal class PortableMEADeviceDetectionStrategy : BaseUSBDeviceDetectionStrategy
	{
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// JUNK_LENGTH is not used below; the offsets 13 and 20 are written out directly.
        /// </summary>
        private const int JUNK_LENGTH = 7;
        private const int API_LENGTH = 2;

        /// <summary>
        /// Creates a new instance of the <see cref="PortableMEADeviceDetectionStrategy" /> class.
        /// </summary>
        /// <param name="modelCode">The device model code.</param>
        /// <param name="vidPid">The VidPid of the device, including the MI device instance(s) to distinguish different subfunctions (e.g. &quot;VID_045E&amp;PID_07AF&amp;MI_00&quot; or &quot;VID_2B97&amp;PID_1102&amp;MI_00&quot;).<br />The list can contain more than one VidPid for the device, for example devices for different vendors or driver versions.</param>
        internal PortableMEADeviceDetectionStrategy(DeviceModelCode modelCode, List<string> vidPid) : base(modelCode, vidPid) {
        }


        /// <summary>
        /// Builds the device descriptor containing the unique instance of the device with the hardware API version.
        /// </summary>
        /// <param name="currentVidPid">The current device vid pid.</param>
        /// <param name="dependentId">The dependent id.</param>
        /// <returns>
        /// The <see cref="UniqueDeviceInstanceWithAPIDescriptor" />.
        /// </returns>
        /// <exception cref="ArgumentException">VidPid cannot be null or empty. - currentVidPid</exception>
        /// <exception cref="ArgumentException">Dependent id cannot be null or empty. - dependentId</exception>
        protected sealed override UniqueDeviceInstanceDescriptor BuildDeviceDescriptor(string currentVidPid, string dependentId)
        {
            if (string.IsNullOrEmpty(currentVidPid))
            {
                throw new ArgumentException("VidPid cannot be null or empty", nameof(currentVidPid));
            }
            if (string.IsNullOrEmpty(dependentId))
            {
                throw new ArgumentException("Dependent id cannot be null or empty", nameof(dependentId));
            }
            // If the model code text is not in dependentId, IndexOf returns -1 and the Substring
            // call throws ArgumentOutOfRangeException.
            int modelCodeIndex = dependentId.IndexOf(m_deviceModelCode.ToDescription(), StringComparison.OrdinalIgnoreCase);
            // This starts at the model code and drops only the last character of dependentId. For
            // model code at index 4 in a 30-character id, this gives 25 characters, from index 4
            // to 28.
            string dependentWithoutBeginAndEndJunk = dependentId.Substring(modelCodeIndex, dependentId.Length - modelCodeIndex - 1);
            // The serial number is the first 13 characters from the model code on, so it starts
            // with the model code text, which the Dispose methods read back from its first five
            // characters.
            string serialNumber = dependentWithoutBeginAndEndJunk.Substring(0, 13);
            // The API version is the two characters at offsets 20 and 21 after the model code, so
            // the trimmed text must be at least 22 characters long.
            string apiVersion = dependentWithoutBeginAndEndJunk.Substring(20, API_LENGTH);
            // Convert.ToInt32 throws FormatException if those two characters are not digits, so
            // the descriptor is never built for such an id.
            m_log.Info($"Device {m_deviceModelCode.ToDescription()} with serial number {serialNumber} and API version {Convert.ToInt32(apiVersion, CultureInfo.InvariantCulture)} connected");
            return new UniqueDeviceInstanceWithAPIDescriptor(m_deviceModelCode,false, Convert.ToInt32(apiVersion, CultureInfo.InvariantCulture), serialNumber);
        }
    }
}
