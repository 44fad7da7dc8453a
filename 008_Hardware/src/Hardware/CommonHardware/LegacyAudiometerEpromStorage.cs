/*
 * Extends the EPROM storage for legacy audiometers: the usable EPROM size is capped at 32768
 * bytes, and a non-null m_legacyProductInfo switches Save and Load to legacy paths. Save uses the
 * base path only on a valid, non-legacy EPROM, and Load checks for legacy calibration before
 * checking validity.
 */
using Common.Interfaces.Hardware;
using Common.SuiteTools;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Represents Audiometer EPROM storage for legacy Elvis box Audiometers.
    /// </summary>
    public partial class LegacyAudiometerEpromStorage : AudiometerEpromStorage
    {
        protected unsafe CAudProductData* m_legacyProductInfo = null;


        public unsafe LegacyAudiometerEpromStorage(IHardware hardware, CModeSwitch* modeSwitch, int address) : base(hardware, modeSwitch, address)
        {
            if (m_epromSize > 32768)
                m_epromSize = 32768;
        }


        public override bool Save()
        {
            if (m_valid && !IsLegacy)
                return base.Save();

            return PrepareEprom(true);
        }


        public override bool Load()
        {
            Initialize();

            if (IsLegacy)
                return LoadLegacyCalibration();

            if (!m_valid)
                return false;

            return base.Load();
        }


        /// <summary>
        /// Places the area in the last 2048 bytes of the capped EPROM, offset by the default
        /// address; a size of 32768 and address 0 give 30720.
        /// </summary>
        protected virtual uint GetLegacyCoexistenceAddress()
        {
            // Hard-code
            return (uint)(m_epromSize - 2048) + (uint)m_defaultAddress;
        }


        /// <summary>
        /// True only while a legacy product block is held.
        /// </summary>
        protected override unsafe bool IsLegacy
        {
            get
            {
                if (m_legacyProductInfo == null)
                    return false;

                return true;
            }
        }


        /// <summary>
        /// DestroyThis runs inside try so the base Dispose still runs if it throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                DestroyThis();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
