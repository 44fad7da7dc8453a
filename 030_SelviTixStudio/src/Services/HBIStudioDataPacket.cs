/*
 * Plain data carriers for one upload: the packet holds the client, the cached studio sessions with
 * their reports and per-data-set change flags, and the audiometry frequency lists sent with them.
 */
using System.Collections.Generic;
using Common.Interfaces.Data;
using HearingBI.DTO;

namespace SelviTix.Studio.Services
{
    public class HBIStudioDataSet
    {
        public ISession Session;
        public string Report;
        public bool SaveAsNew;
        public List<bool> ModifiedDataSets;
    }

    public class HBIStudioDataPacket : BinaryPacketHeader
    {
        public IClientData Client;
        public List<HBIStudioDataSet> DataSets;
        public List<int> PTAFrequencies;
        public List<int> HFAFrequencies;
    }
}
