/*
 * Reads and writes an audiometer EEPROM's calibrations and output map as packed, CRC-checked
 * blocks. ReadBlock and WriteBlock are the shared primitives: each block is placed by an address
 * and the space it may take, and every read is checked against the stored CRC. Load reads the
 * calibration block, writes the cache back when the check fails, and then rebuilds each
 * calibration object. SaveCalibration serializes the calibrations the same way and writes them
 * under the next data id, which m_calDataId carries from one load or save to the next. Load and
 * SaveCalibration clear m_calChanged only once they succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of AudiometerEpromStorage: the EEPROM layout. From m_address: a product data header,
    /// the output map block in a space of its own, then the calibration block up to the end of
    /// the storage. A block is a CalibrationData header (size, CRC-32 and unpacked size of the
    /// data, data id) followed by its data, packed with Deflate. The data names the class of each
    /// object and holds its ToBinary bytes, so Load creates the same classes that were saved.
    /// </summary>
    public partial class AudiometerEpromStorage
    {
        /// <summary>
        /// ReadProductInfo accepts a header only with this id and EpromVersion, and SaveHeader
        /// writes both.
        /// </summary>
        protected const uint EpromId = 0x4C414341; // "ACAL"
        protected const ushort EpromVersion = 1;
        /// <summary>Space of the output map block, so that the calibration block stays in place</summary>
        protected const int OutputMapSpace = 512;

        /// <summary>
        /// Data id of the calibration block last loaded or written; SaveCalibration, and a recovery
        /// without a header, write under this id plus one.
        /// </summary>
        private ushort m_calDataId;

        /// <summary>
        /// The output map block starts right after the product data header at m_address.
        /// </summary>
        protected unsafe int OutputMapAddress => m_address + sizeof(CProductDataHeaderEx);
        protected int CalibrationAddress => OutputMapAddress + OutputMapSpace;
        /// <summary>
        /// Runs from the calibration block to the end of the storage. Example: with m_address and
        /// m_defaultAddress both 0, a 16-byte product header and 4096 bytes of storage, the map
        /// block is at 16 and the calibration block at 528, with 3568 bytes.
        /// </summary>
        protected int CalibrationSpace => m_defaultAddress + m_epromSize - CalibrationAddress;

        /// <summary>
        /// Loads the calibrations. Data that fails its check is recovered from the cache file of
        /// the same data id and CRC when there is one; data read well is cached.
        /// </summary>
        public virtual unsafe bool Load()
        {
            // Nothing is read unless m_valid holds after Initialize.
            Initialize();
            if (!m_valid)
                return false;

            CalibrationData header = new CalibrationData();
            byte[] packed = ReadBlock(CalibrationAddress, CalibrationSpace, &header);
            // The header holds what was read of the failed block, so the recovery can find the
            // cache file of that data id and CRC; the recovered block is read again so it passes
            // the same check.
            if (packed == null && RecoverEpromCache(&header))
                packed = ReadBlock(CalibrationAddress, CalibrationSpace, &header);
            if (packed == null)
            {
                SendTelemetry("Failed to read calibration EPROM");
                return false;
            }

            try
            {
                // The calibrations go into a local list and replace m_calibrations only after all
                // are read, so an exception leaves the previous list in place.
                List<ITransducerCalibration> calibrations = new List<ITransducerCalibration>();
                byte[] raw = Unpack(packed, header.m_usize);
                using (BinaryReader reader = new BinaryReader(new MemoryStream(raw)))
                {
                    // An empty unpacked block (m_usize 0) means no calibrations, not a missing
                    // count.
                    int count = raw.Length > 0 ? reader.ReadInt32() : 0;
                    for (int i = 0; i < count; i++)
                    {
                        // An entry whose class is not found or whose FromBinary fails is reported
                        // and skipped; the rest still load because ReadObject consumes the entry's
                        // bytes either way.
                        ITransducerCalibration calibration = ReadObject<ITransducerCalibration>(reader, out byte[] data);
                        if (calibration != null && calibration.FromBinary(data))
                            calibrations.Add(calibration);
                        else
                            SendTelemetry("Failed to load a calibration from the EPROM");
                    }
                }
                m_calibrations = calibrations;
            }
            catch (Exception ex)
            {
                SendTelemetry("Failed to load calibration EPROM: " + ex.Message);
                return false;
            }

            // Later saves number on from the id just read.
            m_calDataId = header.m_dataId;
            m_calChanged = false;
            SaveEpromCache(&header, packed);
            return true;
        }

        protected virtual unsafe bool ReadProductInfo()
        {
            CProductDataHeaderEx header;
            // Returns true only when the header is read and its id, version and CRC all match.
            if (!Toolset.ReadDeviceArray(m_switch, &header, sizeof(CProductDataHeaderEx), m_address))
                return false;

            return header.m_id == EpromId && header.m_version == EpromVersion && header.m_crc == Toolset.CalcCRC32(&header, 12, 0);
        }

        protected virtual unsafe bool SaveHeader()
        {
            CProductDataHeaderEx header = new CProductDataHeaderEx();
            header.m_id = EpromId;
            header.m_version = EpromVersion;
            header.m_headerSize = (ushort)sizeof(CProductDataHeaderEx);
            // The header records the space after itself, which is the output map space plus the
            // calibration space.
            header.m_size = (uint)(OutputMapSpace + CalibrationSpace);
            // The CRC is computed after the other fields are set, and ReadProductInfo checks it in
            // the same way.
            header.m_crc = Toolset.CalcCRC32(&header, 12, 0);
            if (Toolset.WriteDeviceArray(m_switch, &header, sizeof(CProductDataHeaderEx), m_address))
                return true;

            SendTelemetry("Failed to write calibration EPROM header");
            return false;
        }

        protected virtual unsafe void LoadOutputMap()
        {
            // Reset first, so any failure below leaves no output map and no pending change.
            m_outputMap = null;
            m_outMapChanged = false;

            CalibrationData header = new CalibrationData();
            byte[] packed = ReadBlock(OutputMapAddress, OutputMapSpace, &header);
            // An empty block is what SaveOutputMap writes when there is no map, so it loads as
            // none.
            if (packed == null || packed.Length == 0)
                return;

            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(Unpack(packed, header.m_usize))))
                {
                    ITransducerOutputMap outputMap = ReadObject<ITransducerOutputMap>(reader, out byte[] data);
                    if (outputMap != null && outputMap.FromBinary(data))
                        m_outputMap = outputMap;
                    else
                        SendTelemetry("Failed to load the output map from the EPROM");
                }
            }
            catch (Exception ex)
            {
                SendTelemetry("Failed to load the output map from the EPROM: " + ex.Message);
            }
        }

        protected virtual unsafe bool SaveOutputMap()
        {
            // Without a map an empty block is written, which LoadOutputMap reads back as no map.
            byte[] raw = new byte[0];
            if (m_outputMap != null)
            {
                using (MemoryStream stream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    WriteObject(writer, m_outputMap, m_outputMap.ToBinary());
                    writer.Flush();
                    raw = stream.ToArray();
                }
            }

            CalibrationData header = new CalibrationData();
            // The output map is always written under data id 0, and its header is not kept.
            if (!WriteBlock(OutputMapAddress, OutputMapSpace, Pack(raw), (uint)raw.Length, 0, &header))
                return false;

            m_outMapChanged = false;
            return true;
        }

        /// <summary>Writes the calibrations under the next data id and caches what was written</summary>
        protected virtual unsafe bool SaveCalibration()
        {
            byte[] raw;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // A null list is saved as a count of 0, which Load reads back as an empty list.
                List<ITransducerCalibration> calibrations = m_calibrations ?? new List<ITransducerCalibration>();
                writer.Write(calibrations.Count);
                foreach (ITransducerCalibration calibration in calibrations)
                    WriteObject(writer, calibration, calibration.ToBinary());
                writer.Flush();
                raw = stream.ToArray();
            }

            byte[] packed = Pack(raw);
            CalibrationData header = new CalibrationData();
            // The id is computed as an int and then cast, so an id of 65535 wraps to 0.
            if (!WriteBlock(CalibrationAddress, CalibrationSpace, packed, (uint)raw.Length, (ushort)(m_calDataId + 1), &header))
                return false;

            m_calDataId = header.m_dataId;
            m_calChanged = false;
            SaveEpromCache(&header, packed);
            return true;
        }

        /// <summary>
        /// Writes the cached calibration block back to the EEPROM: the cache file of the data id and
        /// CRC in pCalData, or without it the newest cache file of this device.
        /// </summary>
        protected unsafe bool RecoverEpromCache(void* pCalData)
        {
            try
            {
                string path = pCalData != null ? GetEpromFilePath(pCalData) : FindEpromCache();
                if (path == null || !File.Exists(path))
                    return false;

                CalCache cache = new CalCache();
                if (!SuiteProps.LoadJson(cache, path) || cache.Data == null)
                    return false;
                fixed (byte* data = cache.Data)
                {
                    // The cached bytes must match their own CRC before anything is written to the
                    // EEPROM.
                    if (Toolset.CalcCRC32(data, cache.Data.Length, 0) != cache.Crc32)
                        return false;
                }

                // The recovered block keeps the data id it had; without a header it gets the id
                // after m_calDataId.
                ushort dataId = pCalData != null ? ((CalibrationData*)pCalData)->m_dataId : (ushort)(m_calDataId + 1);
                CalibrationData header = new CalibrationData();
                // cache.Data is written as the packed block, with cache.USize as its unpacked
                // size, and WriteBlock computes the CRC again.
                if (!WriteBlock(CalibrationAddress, CalibrationSpace, cache.Data, cache.USize, dataId, &header))
                    return false;

                SendTelemetry("Calibration EPROM recovered from " + Path.GetFileName(path));
                return true;
            }
            catch (Exception ex)
            {
                SendTelemetry("Failed to recover calibration EPROM: " + ex.Message);
                return false;
            }
        }

        private string FindEpromCache()
        {
            string dir = GetEpromFileDir();
            // With no cache directory there is no cache file, so a recovery without a header
            // fails.
            if (!Directory.Exists(dir))
                return null;

            unsafe
            {
                string pattern = FileHelper.GetSafeFileName(GetEpromFileName(null), false);
                // Files matching the name pattern are ordered by last write time, and the result
                // is null when none match.
                return new DirectoryInfo(dir).GetFiles(pattern).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
            }
        }

        /// <summary>The data of a block; null when it cannot be read or fails its check</summary>
        protected unsafe byte[] ReadBlock(int address, int space, CalibrationData* header)
        {
            // The header is read into the caller's struct first, so the caller sees it even when
            // the data is rejected.
            if (!Toolset.ReadDeviceArray(m_switch, header, sizeof(CalibrationData), address))
                return null;
            // A size beyond the space left after the header is rejected before any buffer is
            // allocated. Example: with a space of 512 and, say, a 12-byte header, at most 500
            // bytes are allowed.
            if (header->m_size > space - sizeof(CalibrationData))
                return null;

            byte[] data = new byte[header->m_size];
            fixed (byte* p = data)
            {
                // An empty block has no data to read, but its CRC is still compared.
                if (data.Length > 0 && !Toolset.ReadDeviceArray(m_switch, p, data.Length, address + sizeof(CalibrationData)))
                    return null;
                if (Toolset.CalcCRC32(p, data.Length, 0) != header->m_crc)
                    return null;
            }
            return data;
        }

        protected unsafe bool WriteBlock(int address, int space, byte[] packed, uint unpackedSize, ushort dataId, CalibrationData* header)
        {
            // Data that is too large is refused before anything is written, so the old block stays
            // whole.
            if (sizeof(CalibrationData) + packed.Length > space)
            {
                SendTelemetry("Calibration EPROM too small: " + packed.Length + " bytes do not fit");
                return false;
            }

            header->m_size = (uint)packed.Length;
            header->m_usize = unpackedSize;
            header->m_dataId = dataId;
            fixed (byte* p = packed)
            {
                // The CRC covers the packed bytes, which is what ReadBlock checks.
                header->m_crc = Toolset.CalcCRC32(p, packed.Length, 0);
                // The header is written first and the data after it; an empty block writes only
                // the header.
                if (Toolset.WriteDeviceArray(m_switch, header, sizeof(CalibrationData), address) &&
                    (packed.Length == 0 || Toolset.WriteDeviceArray(m_switch, p, packed.Length, address + sizeof(CalibrationData))))
                    return true;
            }

            SendTelemetry("Failed to write calibration EPROM");
            return false;
        }

        private static byte[] Pack(byte[] raw)
        {
            // Empty input stays empty, so an empty block has size 0 and unpacks with m_usize 0.
            if (raw.Length == 0)
                return raw;
            using (MemoryStream stream = new MemoryStream())
            {
                using (DeflateStream deflate = new DeflateStream(stream, CompressionMode.Compress))
                    deflate.Write(raw, 0, raw.Length);
                // ToArray is called only after the DeflateStream is disposed, because disposing it
                // writes the last compressed bytes.
                return stream.ToArray();
            }
        }

        private static byte[] Unpack(byte[] packed, uint unpackedSize)
        {
            byte[] raw = new byte[unpackedSize];
            using (DeflateStream deflate = new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress))
            {
                int read = 0, count;
                // Read may return fewer bytes than asked, so the loop runs until the buffer is
                // full or the stream ends.
                while (read < raw.Length && (count = deflate.Read(raw, read, raw.Length - read)) > 0)
                    read += count;
                // Data shorter than m_usize throws, and Load and LoadOutputMap catch and report
                // it.
                if (read != raw.Length)
                    throw new InvalidDataException("Calibration EPROM data is shorter than its header says");
            }
            return raw;
        }

        private static void WriteObject(BinaryWriter writer, object obj, byte[] data)
        {
            Type type = obj.GetType();
            // The class is named by its full name and assembly name without a version, and
            // ReadObject passes this string to Type.GetType.
            writer.Write(type.FullName + ", " + type.Assembly.GetName().Name);
            // The length prefix lets ReadObject read past the data of a class it cannot find.
            writer.Write(data.Length);
            writer.Write(data);
        }

        /// <summary>A new object of the class named in the data; null when that class is not found</summary>
        private static T ReadObject<T>(BinaryReader reader, out byte[] data) where T : class
        {
            // With false as its second argument, Type.GetType returns null for an unknown class
            // instead of throwing.
            Type type = Type.GetType(reader.ReadString(), false);
            // The data is read whatever the class, which keeps the reader aligned on the next
            // object.
            data = reader.ReadBytes(reader.ReadInt32());
            // Activator.CreateInstance needs a parameterless constructor, and a class that is not
            // a T gives null.
            return type != null ? Activator.CreateInstance(type) as T : null;
        }
    }
}
