/*
 * Duplex service: clients connect and disconnect by Guid, and can query the reward videos.
 */
using System;
using System.ServiceModel;

namespace Modules.VROAModule.Base.Remote
{
    [ServiceContract(CallbackContract = typeof(IVRARemoteClient))]
    public interface IVRARemoteServer
    {
        /// <summary>
        /// Takes the client's version and returns a Version, so each side can compare the two.
        /// </summary>
        [OperationContract]
        Version Connect(Guid clientGuid, Version clientVersion);

        [OperationContract]
        void Disconnect(Guid clientGuid);

        [OperationContract]
        RewardVideoDTO[] GetFiles();
    }
}
