using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.PortableMEA.EventArgsTypes;
using System;

namespace Peldador.Gen2.PortableMEA.Interfaces
{
    /// <summary>
    /// Behavior interface which defines the interface between Detector and Timpani Devices
    /// </summary>
    public interface IPortableMEADockingDevice : IPortableMEADevice, IPortableMEAConnectionHandler, IFeaturesCollection
    {
        #region Properties

        /// <summary>
        /// Property to check whether Timpani is connected via USB or not
        /// </summary>
        bool IsDeviceDocked { get; }

        #endregion

        #region Events

        /// <summary>
        /// Event Occurs when Timpani is Docked into Detector
        /// </summary>
        event EventHandler DeviceDocked;

        /// <summary>
        /// Event occurs when Timpani is UnDocked from the Detectr
        /// </summary>
        event EventHandler DeviceUnDocked;

        /// <summary>
        /// Event Occurs when Timpani is Docked into the Detector and Timpani firmware is not supported with Detector software
        /// </summary>
        event EventHandler<DeviceApiUnsupportedEventArgs> DeviceAPIUnsupported;

        #endregion
    }
}
