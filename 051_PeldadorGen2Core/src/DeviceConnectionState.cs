namespace Peldador.Gen2.Core
{
    /// <summary>
    /// States of the device connection state machine, in the order Connect passes them.
    /// </summary>
    internal enum DeviceConnectionState
    {
        Idle,
        FwConnected,
        APIOk,
        NoErrors,
        StatusReady,
        Connected
    }
}
