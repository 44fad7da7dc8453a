/*
 * Operations that the server calls back on each connected client, since IVRARemoteServer names
 * this interface as its callback contract.
 */
using Common.Interfaces.Enums;
using System.Collections.Generic;
using System.ServiceModel;

namespace Modules.VROAModule.Base.Remote
{
    public interface IVRARemoteClient
    {
        [OperationContract]
        ScreenSide[] StartVRA();

        [OperationContract]
        void StopVRA();

        /// <summary>
        /// Sent from the server so the client can react to the server going away.
        /// </summary>
        [OperationContract]
        void ServerShutdown();

        [OperationContract]
        void ShowReward(ScreenSide screenSide, string fileName, int rewardLength);

        [OperationContract]
        void LoadReward(string fileName);

        /// <summary>
        /// Gives the client the list of file names to keep in step with the server.
        /// </summary>
        [OperationContract]
        void SyncFiles(IList<string> files);
    }
}
