using System.Collections.Generic;
using Common.Interfaces.Core.Aud;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of LegacyAudiometerEpromStorage. A legacy EEPROM starts with the product data of the
    /// Elvis box (CAudProductData: size, CRC-32, version, data); its storage of this program then
    /// sits in the last 2048 bytes (the coexistence address), so that both can be kept.
    /// </summary>
    public partial class LegacyAudiometerEpromStorage
    {
        /// <summary>
        /// The storage at the default address, else the legacy product data there and the storage
        /// at the coexistence address.
        /// </summary>
        protected override unsafe bool ReadProductInfo()
        {
            m_address = m_defaultAddress;
            if (base.ReadProductInfo())
                return true;

            CAudProductData header;
            if (!Toolset.ReadDeviceArray(m_switch, &header, CAudProductData.HeaderSize, m_defaultAddress))
                return false;
            int maxSize = (int)GetLegacyCoexistenceAddress() - m_defaultAddress - CAudProductData.HeaderSize;
            if (header.m_size <= 0 || header.m_size > maxSize)
                return false;

            CAudProductData* legacy = CAudProductData.Create(header.m_size);
            if (!Toolset.ReadDeviceArray(m_switch, legacy, CAudProductData.HeaderSize + header.m_size, m_defaultAddress) ||
                legacy->m_crc != Toolset.CalcCRC32(&legacy->m_data, legacy->m_size, 0))
            {
                CAudProductData.Destroy(legacy);
                return false;
            }

            DestroyThis();
            m_legacyProductInfo = legacy;
            m_address = (int)GetLegacyCoexistenceAddress();
            return base.ReadProductInfo();
        }

        /// <summary>
        /// The calibrations this program saved at the coexistence address. The calibration tables
        /// of the legacy product data are not read.
        /// </summary>
        protected virtual bool LoadLegacyCalibration()
        {
            if (m_valid)
                return base.Load();

            m_calibrations = new List<ITransducerCalibration>();
            SendTelemetry("Legacy calibration EPROM holds no calibration of this program");
            return false;
        }

        /// <summary>
        /// Writes header and output map when the storage is blank or force is set, then the
        /// calibrations when they changed (a blank storage without changes gets the cached ones).
        /// True when calibrations were written.
        /// </summary>
        protected virtual unsafe bool PrepareEprom(bool force)
        {
            if (!m_initialized)
                Initialize();

            bool blank = !m_valid;
            if (force || blank)
            {
                SaveHeader();
                SaveOutputMap();
                if (blank && !m_calChanged)
                    RecoverEpromCache(null);
                m_valid = true;
            }

            return m_calChanged && SaveCalibration();
        }

        private unsafe void DestroyThis()
        {
            if (m_legacyProductInfo != null)
            {
                CAudProductData.Destroy(m_legacyProductInfo);
                m_legacyProductInfo = null;
            }
        }
    }
}
