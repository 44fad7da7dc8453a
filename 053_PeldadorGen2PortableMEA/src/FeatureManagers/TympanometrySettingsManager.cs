using WelvoVex;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System.Reflection;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Provides methods to manage tympanometry settings - normality range and pick (peak) evaluation setting.
    /// </summary>
    /// <seealso cref="ITympanometrySettings" />
    internal class TympanometrySettingsManager : ITympanometrySettings
    {
        #region Member Variables

        /// <summary>
        /// Logs messages
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Portable MEA device manager instance
        /// </summary>
        private readonly IPortableMEADeviceManager m_deviceManager;

        /// <summary>
        /// Tympanometry normality range.
        /// </summary>
        private TympanometryNormalityRange m_normalityRange;

        /// <summary>
        /// Should show peak evaluation (pick in tympanogram - PASS/REFER).
        /// </summary>
        private bool m_showPickInTympanometry;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TympanometrySettingsManager" /> class.
        /// </summary>
        /// <param name="deviceManager">Portable MEA device manager instance.</param>
        public TympanometrySettingsManager(IPortableMEADeviceManager deviceManager)
        {
            m_deviceManager = deviceManager;
            m_normalityRange = null;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public TympanometryNormalityRange NormalityRange
        {
            get => m_normalityRange;
        }

        /// <inheritdoc />
        public bool ShowPeakEvaluation
        {
            get => m_showPickInTympanometry;
        }

        #endregion

        #region Initialization and Destruction

        /// <summary>
        /// Gets the tympanometry settings from the device.
        /// </summary>
        /// <returns><c>true</c> if the settings were loaded successfully; otherwise <c>false</c>.</returns>
        /// <exception cref="PortableMEACommunicationException">For DLL errors other than USB_COM_UNSUPPORTED_COMMAND.</exception>
        internal bool Initialize()
        {
            // Firmware without this command yields false, not an exception, so callers can carry
            // on without the settings.
            ERROR_MSG em = m_deviceManager.GetTympanometryNormalityRange(out WelvoVex.TympanometryNormalityRange normRange);
            if (em == ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND)
            {
                m_log.Warn($"{nameof(m_deviceManager.GetTympanometryNormalityRange)} command is not supported by the device firmware.");
                return false;
            }
            else if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException(nameof(m_deviceManager.GetTympanometryNormalityRange), em);
            }

            // The range is kept even if the peak setting read below reports unsupported and the
            // method returns false.
            m_normalityRange = new TympanometryNormalityRange(normRange.MaxPressure, normRange.MinPressure, normRange.MaxCompliance, normRange.MinCompliance);

            // Runs only after the range read succeeds; if this command is unsupported,
            // m_showPickInTympanometry keeps its previous value.
            em = m_deviceManager.GetTympanometryShowPassFailSetting(out bool showPickInTympanometry);
            if (em == ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND)
            {
                m_log.Warn($"{nameof(m_deviceManager.GetTympanometryShowPassFailSetting)} command is not supported by the device firmware.");
                return false;
            }
            else if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException(nameof(m_deviceManager.GetTympanometryShowPassFailSetting), em);
            }

            m_showPickInTympanometry = showPickInTympanometry;

            return true;
        }

        /// <summary>
        /// Deinitializes the tympanometry settings.
        /// </summary>
        internal void Reset()
        {
            // Also serves as the not-loaded state: NormalityRange is null until Initialize
            // succeeds.
            m_normalityRange = null;
            m_showPickInTympanometry = false;
        }

        #endregion
    }
}
