/*
 * Keeps an in-memory list of transducer calibrations and an output map for an audiometer EPROM,
 * reading lazily on first access and writing back on Save. Initialize runs once: it clears the
 * calibration change flag and, when ReadProductInfo succeeds, marks the storage valid and loads
 * the output map. Add, Remove and Clear edit the in-memory list and flag it as changed when a list
 * exists. Save first prepares an EPROM that is not valid, or writes a changed output map, and then
 * writes calibrations only when the list changed. SaveEpromCache also stores a JSON copy of a
 * calibration blob under the data path, named by hardware id, serial, a data id and a CRC.
 */
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Represents Audiometer EPROM storage for calibration data.
    /// </summary>
    public partial class AudiometerEpromStorage : IAudiometerCalibrationStorage, IDisposable
    {
        protected IHardware m_hardware;
        protected int m_epromSize;
        protected ITelemetryControl m_telemetry;
        protected int m_defaultAddress;
        protected int m_address;
        protected unsafe CModeSwitch* m_switch = null;
        /// <summary>
        /// Set at the start of Initialize, before anything is read, so a failed read is not retried
        /// on later accesses.
        /// </summary>
        protected bool m_initialized;
        /// <summary>
        /// True once product info has been read, or once PrepareEprom has written a fresh header
        /// and map; it decides whether Save and the OutputMap setter must prepare the EPROM first.
        /// </summary>
        protected bool m_valid;
        /// <summary>
        /// Set by Add, Remove and Clear; Save writes calibrations only while it is true.
        /// </summary>
        protected bool m_calChanged;
        protected List<ITransducerCalibration> m_calibrations;
        protected ITransducerOutputMap m_outputMap;
        protected bool m_outMapChanged;


        /// <summary>
        /// The address is kept both as the current and the default address, and the EPROM size is
        /// read through modeSwitch here, so modeSwitch must not be null.
        /// </summary>
        public unsafe AudiometerEpromStorage(IHardware hardware, CModeSwitch* modeSwitch, int address)
        {
            m_hardware = hardware;
            m_switch = modeSwitch;
            m_address = address;
            m_defaultAddress = address;
            m_epromSize = (int)modeSwitch->m_EPROMSize;
            m_outputMap = null;
            m_calibrations = null;
            // May resolve to null; SendTelemetry checks for that before tracing.
            m_telemetry = SuiteProps.Resolve<ITelemetryControl>();
            GC.KeepAlive(this);
        }


        ~AudiometerEpromStorage()
        {
            Dispose(false);
        }


        public virtual Boolean IsReadOnly
        {
            get { return false; }
        }


        public virtual ITransducerOutputMap OutputMap
        {
            get
            {
                Initialize();
                return m_outputMap; // Could be null, if not validated
            }
            set
            {
                // The change flag is set before preparing, because PrepareEprom on an EPROM that
                // is not valid writes the header and map together; the check below then writes the
                // map if it is still flagged.
                m_outputMap = value;
                m_outMapChanged = true;

                if (!m_valid)
                    PrepareEprom();

                if (m_outMapChanged)
                    SaveOutputMap();
            }
        }


        public virtual IEnumerable<ITransducerCalibration> Calibrations
        {
            get
            {
                Initialize();
                // Returns the live list, not a copy, and stays null while nothing has created a
                // list, for example when product info could not be read and nothing was added.
                return m_calibrations;
            }
        }


        /// <summary>
        /// Replaces any existing entries with the same TransducerId, so adding the same transducer
        /// twice leaves one entry; data must not be null because its id is read first.
        /// </summary>
        public virtual void Add(ITransducerCalibration data)
        {
            if (m_calibrations == null)
                m_calibrations = new List<ITransducerCalibration>();

            // Make sure this TD is not already added!
            Remove(data.TransducerId);
            m_calibrations.Add(data);
            m_calChanged = true;
        }


        /// <summary>
        /// Compares ids with string equality and removes every match; the i-- re-checks the element
        /// that shifted into the removed slot. The list is flagged as changed even when nothing
        /// matched.
        /// </summary>
        public virtual void Remove(string transducerId)
        {
            if (m_calibrations != null)
            {
                // Make sure this TD is not already added!
                for (int i = 0; i < m_calibrations.Count; i++)
                {
                    if (m_calibrations[i].TransducerId == transducerId)
                    {
                        m_calibrations.RemoveAt(i);
                        i--;
                    }
                }

                m_calChanged = true;
            }
        }


        /// <summary>
        /// Returns true only when calibrations were written; a Save that writes only the header or
        /// output map returns false.
        /// </summary>
        public virtual bool Save()
        {
            if (!m_valid)
                PrepareEprom();
            else if (m_outMapChanged)
                SaveOutputMap();

            if (m_calChanged)
            {
                SaveCalibration();
                return true;
            }

            return false;
        }


        public virtual void Clear()
        {
            if (m_calibrations != null)
            {
                m_calibrations.Clear();
                m_calChanged = true;
            }
        }


        /// <summary>
        /// Only the first call does any work, so repeated property reads cost nothing after the
        /// first one.
        /// </summary>
        protected virtual void Initialize()
        {
            if (!m_initialized)
            {
                m_initialized = true;
                m_calChanged = false;

                if (ReadProductInfo())
                {
                    m_valid = true;
                    LoadOutputMap();
                }
            }
        }


        /// <summary>
        /// Calling Initialize first ensures m_valid reflects what is already on the EPROM, so valid
        /// data is not overwritten with a new header.
        /// </summary>
        protected virtual unsafe void PrepareEprom()
        {
            if (!m_initialized)
                Initialize();

            // NOTE: Cal data exists if map exists. Always need to save both at once, as
            //       this brand new EPROM will have the default zero data!

            if (!m_valid)
            {
                SaveHeader();
                SaveOutputMap();
                RecoverEpromCache(null);
                m_valid = true;
            }
        }


        /// <summary>
        /// pCalData must point to a CalibrationData block whose CRC and size are copied into the
        /// cache record. An existing file with the same name means this exact blob is already
        /// cached, so nothing is written. Any exception is turned into a telemetry trace and not
        /// rethrown.
        /// </summary>
        protected unsafe void SaveEpromCache(void* pCalData, byte[] blob)
        {
            try
            {
                CalibrationData* cdp = (CalibrationData*)pCalData;
                string cachePath = GetEpromFilePath(pCalData);

                if (File.Exists(cachePath))
                    return;

                CalCache cache = new CalCache();
                cache.Device = m_hardware.Id;
                cache.Serial = m_hardware.Device.Serial;
                // Local time, not UTC, is stored in the record.
                DateTime now = DateTime.Now;
                cache.Time = now;
                cache.Crc32 = cdp->m_crc;
                cache.USize = cdp->m_usize;
                cache.Data = blob;

                // Cleanup old data (slow and steady)
                string pattern = GetEpromFileName(null);
                // Passes this device's wildcard name, so only cache files for this hardware id and
                // serial are affected by the first cleanup.
                FileHelper.Cleanup(GetEpromFileDir(), pattern, 0);

                // Write new cache item!
                SuiteProps.SaveJson(cache, cachePath, JsonTools.Flags.Compact);

                // In case too many are piling up!
                pattern = "*.eprom";
                FileHelper.Cleanup(GetEpromFileDir(), pattern, 5);
            }
            catch (Exception ex)
            {
                string serial = ex.Message;
                string msg = "Failed to save calibration EPROM: " + serial;
                SendTelemetry(msg);
            }

            // Keeps the object reachable until the unmanaged pointer work above has finished.
            GC.KeepAlive(this);
        }


        protected string GetEpromFileDir()
        {
            // The cache lives in a Calibration\Cache folder below the configured data path.
            return Path.Combine(SuiteProps.Resolve<IConfiguration>().DataPath, "Calibration\\Cache");
        }


        /// <summary>
        /// With a block, it reads a 16-bit data id at byte offset 16 and the CRC; for example, id
        /// "A", serial "123", data id 7 and CRC 3054 give "A_123_7_3054.eprom". With null, it
        /// returns a pattern that matches every cache file for this device.
        /// </summary>
        protected unsafe string GetEpromFileName(void* pCalData)
        {
            if (pCalData != null)
            {
                CalibrationData* cdp = (CalibrationData*)pCalData;
                ushort dataId = *(ushort*)((byte*)pCalData + 16);
                return string.Format("{0}_{1}_{2}_{3}.eprom", m_hardware.Id, m_hardware.Device.Serial, dataId, (uint)cdp->m_crc);
            }

            return string.Format("{0}_{1}_*_*.eprom", m_hardware.Id, m_hardware.Device.Serial);
        }


        protected unsafe string GetEpromFilePath(void* pCalData)
        {
            // The name is passed through GetSafeFileName because the hardware id and serial are
            // embedded in it as they are.
            string fileName = FileHelper.GetSafeFileName(GetEpromFileName(pCalData), false);
            return Path.Combine(GetEpromFileDir(), fileName);
        }


        protected void SendTelemetry(string text)
        {
            if (m_telemetry != null)
                m_telemetry.Trace("AudEpromStorage", text);
        }


        /// <summary>
        /// The base storage is never legacy; derived storages override this.
        /// </summary>
        protected virtual bool IsLegacy
        {
            get { return false; }
        }


        /// <summary>
        /// The base class holds nothing to release; derived classes override this and call back to
        /// it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
