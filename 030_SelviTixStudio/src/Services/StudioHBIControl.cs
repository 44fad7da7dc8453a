/*
 * Collects studio sessions and hardware calibration data between uploads and turns them into
 * compressed binary packets for the base HBI control. CacheSession merges sessions with new data
 * into one pending packet in m_data, guarded by lock(this). CreateDataPackets builds the data
 * packet with generated reports, appends the hardware packets, and then drops the pending data.
 * OnDataProcessed also drops it once a data packet has been handled. The CacheHardware overloads
 * turn devices or identifiers into hardware records held by HBIHardwareData.
 */
using Common.Config.TestSettings.Aud;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Common.Data.Tinnitus;
using HearingBI;
using HearingBI.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Common.Data.Helpers;

namespace SelviTix.Studio.Services
{
    class StudioHBIControl : HBIControl
    {
        private const string StudioAppId = "<studio-app-id>";
        private const string StudioAppSecret = "<studio-app-secret>";

        private HBIStudioDataPacket m_data;

        /// <summary>
        /// Set by the owner to render one module's report from all pending sessions. If it is unset
        /// or returns no bytes, no data packet is built.
        /// </summary>
        public Func<ModuleId, IList<ISession>, byte[]> CreateReport;

        public StudioHBIControl(IHBISettings hbiSettings) :
            base(hbiSettings,
                StudioAppId,
                StudioAppSecret)
        { }

        public override bool Open()
        {
            if (!base.Open())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// HBI Control will use the studio's AudSettings to set AudSettings needed for packaging data.
        /// </summary>
        public AudSettings AudSettings => m_audSettings ??= SuiteProps.GetSetting<AudSettings>();
        private AudSettings m_audSettings;

        #region Studio Binary Packets

        public bool HasData
        {
            get
            {
                lock (this)
                {
                    // True only when a pending packet exists with a client and at least one data
                    // set. The lock is re-entrant, so CreateDataPacket can call this while already
                    // holding it.
                    return m_data is {DataSets: { }, Client: { }} && m_data.DataSets.Count > 0;
                }
            }
        }

        /// <summary>
        /// Returns null when there is neither a data packet nor any hardware packet. The pending
        /// data is dropped afterwards whether or not a data packet was built, for example when a
        /// report failed.
        /// </summary>
        public override IList<BinaryPacket> CreateDataPackets()
        {
            // Add data tests
            List<BinaryPacket> packets = null;
            void Add(BinaryPacket packet)
            {
                if (packet != null)
                {
                    packets ??= new List<BinaryPacket>();
                    packets.Add(packet);
                }
            }

            Add(CreateDataPacket());

            // Add hardware packets
            var hardwarePackets = HBIHardwareData.CreateDataPackets();
            if (hardwarePackets != null)
            {
                foreach (BinaryPacket hardwarePacket in hardwarePackets)
                {
                    // Each hardware packet's existing payload is wrapped in a HardwarePacketDTO,
                    // stamped and compressed, then written back as that packet's Data.
                    HardwarePacketDTO hardwareData = new HardwarePacketDTO { HardwareDTO = hardwarePacket.Data };
                    hardwarePacket.Data = MakeBinaryPackage(hardwareData, DataTypes.Hardware);
                    Add(hardwarePacket);
                }
            }

            m_data = null;
            return packets;
        }

        private BinaryPacket CreateDataPacket()
        {
            lock (this)
            {
                if (!HasData)
                {
                    return null;
                }

                // Update the modified flag
                foreach (HBIStudioDataSet d in m_data.DataSets)
                {
                    // ModifiedDataSets is rebuilt in session order from each data set's HasNewData
                    // flag. A null or empty session keeps its old list.
                    if (d.Session is { } && d.Session.Any())
                    {
                        d.ModifiedDataSets = new List<bool>();
                        foreach (IDataSet dataSet in d.Session)
                        {
                            d.ModifiedDataSets.Add(dataSet.HasNewData);
                        }
                    }
                }

                // Create Reports
                var sessions = m_data.DataSets.Select(d => d.Session).ToList();
                // One report per module: data sets are grouped by ModuleId, and only the first in
                // each group stores the Base64 report, while every call receives all pending
                // sessions. For example, left and right Aud sessions produce one Aud report,
                // stored on the first.
                foreach (var(id, ds) in m_data.DataSets.GroupBy(x => x.Session.ModuleId).Select(a => (a.Key, a.FirstOrDefault())))
                {
                    // Create Binary Report to Send
                    byte[] report = CreateReport?.Invoke(id, sessions);
                    // A single missing report cancels the whole data packet, although reports
                    // already stored on earlier data sets stay set.
                    if (report == null || report.Length == 0)
                        return null;

                    ds.Report = Convert.ToBase64String(report);
                }

                // The frequency lists are read from the current settings when the packet is built,
                // not when sessions are cached.
                m_data.PTAFrequencies = AudSettings.AudiometryGeneralSettings.PTAFrequencies.ToList();
                m_data.HFAFrequencies = AudSettings.AudiometryGeneralSettings.HFAFrequencies.ToList();
                return new BinaryPacket
                {
                    DataType = DataTypes.Data,
                    Data = MakeBinaryPackage(m_data, DataTypes.Data)
                };
            }
        }

        /// <summary>
        /// Stamps the header with a fresh Guid, the local creation time and the numeric data type.
        /// It then serializes the header to JSON with base-class members first and compresses the
        /// bytes.
        /// </summary>
        private byte[] MakeBinaryPackage(BinaryPacketHeader data, DataTypes dataType)
        {
            data.Guid = Guid.NewGuid();
            data.CreatedDate = DateTime.Now;
            data.DataType = (int)dataType;

            // Serialze and get raw bytes
            JsonSerializer jss = SessionSerializerHelper.GetSerializer();
            jss.ContractResolver = JsonTools.BaseClassFirstContractResolver;
            JsonTools.Save(data, out byte[] byteArray, jss);
            byteArray = SuiteProps.CompressData(byteArray);
            return byteArray;
        }

        public IList<BinaryPacket> CreateHardwarePackets()
        {
            // Returns the hardware packets as HBIHardwareData builds them, without the wrapping
            // and compression that CreateDataPackets applies.
            return HBIHardwareData.CreateDataPackets();
        }

        protected override void OnDataProcessed(BinaryPacket packet)
        {
            lock (this)
            {
                // Only a processed Data packet clears the pending sessions; hardware packets leave
                // them in place.
                if (packet.DataType == DataTypes.Data)
                {
                    m_data?.DataSets?.Clear();
                    m_data = null;
                }
            }
        }

        /// <summary>
        /// Merges one session into the pending packet, keyed by module and ear side, so a repeated
        /// save of the same test replaces the earlier copy instead of duplicating it. Sessions of
        /// modules other than the five listed below are ignored.
        /// </summary>
        public void CacheSession(ISession session, bool asNew)
        {
            if (!CanAcceptData)
            {
                return;
            }

            lock (this)
            {
                if (!session.HasNewData)
                {
                    return;
                }

                m_data ??= new HBIStudioDataPacket();
                // The client is cloned from the first cached session only, and later sessions do
                // not change it.
                m_data.Client ??= session.Client.Clone();
                m_data.DataSets ??= new List<HBIStudioDataSet>();

                // At most one pending data set exists per module and ear side, so a session for
                // the other ear gets its own entry.
                var existingDs = m_data.DataSets?.Where(s => s.Session.ModuleId == session.ModuleId && s.Session.Earside == session.Earside).FirstOrDefault();
                var currSession = existingDs?.Session;

                var moduleId = session.ModuleId;

                //Save the changes only if the tests have new data
                if (moduleId == ModuleId.Aud || moduleId == ModuleId.Rem
                    || moduleId == ModuleId.VNG
                    || moduleId == ModuleId.Otoread || moduleId == ModuleId.Impedance)
                {
                    //Only upload the datasets which are added or modified

                    var tempSession = session.Clone() as ISession;
                    // Works on a clone so the caller's session is untouched. Data sets without
                    // data, and Tinnitus sets that carry legacy data, are dropped.
                    var datasetsToRemove = tempSession.Where(d => !d.HasData || !FilterDataSet(d)).ToList();
                    foreach (var ds in datasetsToRemove)
                        tempSession.Remove(ds, false);

                    // If nothing is left after filtering, the pending packet stays as it was. It
                    // may have been created but be empty, which HasData treats as no data.
                    if (!tempSession.HasData)
                    {
                        return;
                    }

                    if (currSession != null)
                    {
                        // Only data sets with new data are merged, each replacing the cached one
                        // with the same TestId. For example, cached tests A and B plus incoming A
                        // changed and C unchanged leave B and the new A, and C is skipped.
                        foreach (var newDataSet in tempSession)
                        {
                            if (newDataSet.HasNewData)
                            {
                                var oldDataSet = currSession.FirstOrDefault(d => d.TestId == newDataSet.TestId);
                                if (oldDataSet != null)
                                    currSession.Remove(oldDataSet, false);
                                currSession.Add(newDataSet, false);
                            }
                        }

                        // SaveAsNew only ever turns on here; a later call with asNew false leaves
                        // an earlier true in place.
                        if (asNew)
                            existingDs.SaveAsNew = asNew;
                    }
                    else
                    {
                        m_data.DataSets.Add(new HBIStudioDataSet
                        {
                            Session = tempSession,
                            SaveAsNew = asNew
                        });
                    }
                }
            }
        }

        // xPCL runs on same device on which the studio is opened so no need to send the Tinnitus tests.
        private bool FilterDataSet(IDataSet dataSet)
        {
            // Returns false, which removes the data set, only for a Tinnitus data set with legacy
            // data.
            if (dataSet is TinnitusDataSet tds && tds.LegacyData != null)
                return false;
            else return true;
        }

        public void CacheHardware(ModuleId moduleId, IHardware hardware)
        {
            // A missing device counts as simulated, so nothing is cached without a real device.
            if (hardware.Device?.IsSimulated ?? true)
            {
                return;
            }

            // Only modules whose hardware maps to Aud or Rem cache anything here.
            switch (moduleId.HardwareNeeded())
            {
                case ModuleId.Aud:
                    // If IAudCore or its transducer list cannot be resolved, null is passed and
                    // the overload below caches nothing.
                    CacheHardware(moduleId, hardware, SuiteProps.Resolve<Common.Interfaces.Core.Aud.IAudCore>()?.TransducerManager?.Transducers, false);
                    break;
                case ModuleId.Rem:
                    CacheHardware(moduleId, hardware, hardware.Device?.GetInterface<IRemHitCalibration>(), false);
                    break;
            }
        }

        public void CacheHardware(ModuleId moduleId, IHardware hardware, object data, bool force = false)
        {
            //XR18 is online mode but a simulated Hardware so even when PCL gets switched to OnLine Mode, it is sending simulated calibration data to server
            if (hardware.Device?.IsSimulated ?? true)
            {
                return;
            }
            HardwareDTO hardwareDto = null;
            // The runtime type of data picks the record. A transducer list or a Rem calibration is
            // used directly. Any transducer calibration is replaced by the current transducer list
            // from IAudCore. Null or any other type caches nothing.
            switch (data)
            {
                case IList<Common.Interfaces.Core.Aud.ITransducer> transducers:
                    hardwareDto = HBIHardwareData.MakeHardwareDTO(moduleId, hardware, transducers);
                    break;

                case Common.Interfaces.Core.Aud.ITransducerCalibration _:
                    hardwareDto = HBIHardwareData.MakeHardwareDTO(moduleId, hardware, SuiteProps.Resolve<Common.Interfaces.Core.Aud.IAudCore>()?.TransducerManager?.Transducers);
                    break;

                case IRemHitCalibration remHitCalibration:
                    hardwareDto = HBIHardwareData.MakeHardwareDTO(moduleId, hardware, remHitCalibration);
                    break;
            }

            if (hardwareDto != null)
            {
                HBIHardwareData.CacheHardwareDTO(hardwareDto, force);
            }
        }

        public void CacheHardware(ModuleId moduleId, string id, string name, string serial, DateTime? calibrationTime = null, object data = null)
        {
            // Builds the record from plain identifiers, skips the simulation check the other
            // overloads make, and never forces the cache.
            var hardwareDto = HBIHardwareData.MakeHardwareDTO(moduleId, id, name, serial, calibrationTime);
            HBIHardwareData.CacheHardwareDTO(hardwareDto, false);
        }


        #endregion
    }
}
