// Stand-in for the HearingBI analytics client (the in-house library that talks to the HearingBI
// server). It reaches no server: opening needs a server path in the settings, but login and entity
// registration find no server and fail, so the data kept while offline are never uploaded. The packets
// a program builds (CreateDataPackets) are what a sync would send. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Interfaces.Data;

namespace HearingBI
{
    /// <summary>An organisation (entity) the program can be registered with on the server.</summary>
    public class HBIEntity
    {
        public int Id { get; set; }
    }

    /// <summary>Connection of a program (app id and secret) to the HearingBI server of the settings.</summary>
    public abstract class HBIControl
    {
        protected HBIControl(IHBISettings settings, string appId, string appSecret)
        {
            Settings = settings;
        }

        public IHBISettings Settings { get; }

        /// <summary>Uploads the stored offline data after each login when set.</summary>
        public bool AutoSyncOfflineData { get; set; } = true;

        public bool IsOpen { get; private set; }

        public bool IsLoggedIn { get; private set; }

        /// <summary>The entities the server offers after a login; the stand-in reaches no server, so none.</summary>
        public IList<HBIEntity> Entities { get; } = new List<HBIEntity>();

        public HBIEntity SelectedEntity { get; set; }

        /// <summary>Registered when the settings name the entity this program is registered with.</summary>
        public bool IsRegistered => (Settings?.EntityID ?? 0) > 0;

        /// <summary>Data are taken while open, registered and syncing; while offline they wait for a login's sync.</summary>
        public bool CanAcceptData => IsOpen && IsRegistered && (Settings?.SyncActive ?? false);

        /// <summary>Opens the connection; false without a server path in the settings.</summary>
        public virtual bool Open()
        {
            IsOpen = !string.IsNullOrEmpty(Settings?.ServerPath);
            return IsOpen;
        }

        /// <summary>Logs in with the settings' API key; the stand-in reaches no server, so this fails.</summary>
        public Task<bool> Login()
        {
            IsLoggedIn = false;
            return Task.FromResult(false);
        }

        /// <summary>Registers with the entity; the stand-in reaches no server, so the registration stays as it was.</summary>
        public Task RegisterNewEntity(int entityId) => Task.FromResult(false);

        /// <summary>Sends the packets the program has built; without a login nothing is sent and they stay with the program.</summary>
        public Task SyncOfflineData()
        {
            if (!IsLoggedIn)
                return Task.FromResult(false);
            var packets = CreateDataPackets();
            if (packets != null)
                foreach (var packet in packets)
                    OnDataProcessed(packet);
            return Task.FromResult(true);
        }

        /// <summary>The packets to upload; null when there is nothing to send.</summary>
        public abstract IList<BinaryPacket> CreateDataPackets();

        /// <summary>Called for each packet once the server has taken it.</summary>
        protected virtual void OnDataProcessed(BinaryPacket packet)
        {
        }
    }
}
