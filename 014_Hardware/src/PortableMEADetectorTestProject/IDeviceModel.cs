/*
 * Describes a portable analyzer's device model: events for detection, removal, docking and battery
 * changes, and calls to activate and connect. It also exposes status flags and managers for device
 * info, docking, transfers, locking and tympanometry settings. TimpaniImpSource uses its events,
 * activation and connection calls, DataTransferManager and DeviceInfoManager.
 */
namespace PortableMEADetectorTestProject
{
    using System;
    using Peldador.Gen2.PortableMEA.Interfaces;

    interface IDeviceModel
    {
        event EventHandler BatteryStatusChanged;
        event EventHandler DeviceDetected;
        event EventHandler DeviceRemoved;
        event EventHandler DeviceDocked;
        event EventHandler DeviceUndocked;

        void Activate();
        void Deactivate();
        void ConnectDevice();
        void DisconnectDevice();

        int BatteryLevel { get; }
        bool IsDeviceAvailable { get; }
        bool IsDeviceConnected { get; }
        bool IsDeviceCharging { get; }

        IDeviceInfo DeviceInfoManager { get; }
        IDockingInfo DockingInfoManager { get; }
        IDataTransfer DataTransferManager { get; }
        IAsyncDataTransfer AsyncDataTransferManager { get; }
        IDeviceLock DeviceLockManager { get; }
        ITympanometrySettings TympanometrySettingsManager { get; }
	}
}
