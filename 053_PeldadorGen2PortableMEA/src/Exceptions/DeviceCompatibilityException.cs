using Peldador.Gen2.Core.Exceptions;

namespace Peldador.Gen2.PortableMEA.Exceptions
{
    /// <summary>
    /// Excepiton class for errors regarding incompatible detected device customization
    /// </summary>
    /// <seealso cref="Peldador.Gen2.Core.Exceptions.LoggingException" />
    internal class DeviceCompatibilityException : LoggingException
    {
        private int m_supportedCustomization;
        private int m_detectedCustomization;
        /// <summary>
        /// Exception properties
        /// </summary>
        public int SupportedCustomization
        {
            get => m_supportedCustomization;
        }

        public int DetectedCustomization
        {
            get => m_detectedCustomization;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCompatibilityException"/> class.
        /// </summary>
        public DeviceCompatibilityException(int supportedCustomization, int detectedCustomization)
            : base(string.Format("Detected customization {0}, supported customization {1}", detectedCustomization, supportedCustomization), true)
        {
            m_supportedCustomization = supportedCustomization;
            m_detectedCustomization = detectedCustomization;
        }
    }
}
