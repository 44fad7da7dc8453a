using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.ONEHardware
{
    /// <summary>
    /// Watches the Bluetooth headset of the ONE's audiometer: one module, whatever the side.
    /// </summary>
    internal unsafe class ONEAudHeadsetStateMonitor : BaseBtStateMonitor, IAudHeadsetStateMonitor
    {
        /// <summary>
        /// Bluetooth index of the headset module; its power bit is 0x10, one of the 0x50 the ONE
        /// switches on for headphone playback.
        /// </summary>
        internal const int BT_I_AUD = 2;

        // Status and data addresses of the module, after the Bluetooth switches (0x48).
        private const byte StatusAddress = 0x49;
        private const byte DataAddress = 0x4A;

        public ONEAudHeadsetStateMonitor(IBtHardwareDevice device) : base(1, device)
        {
        }

        public override int BtIoNumber => 1;

        public override bool GetBtIoParams(int index, int* btIndex, byte* statusAddress, byte* address)
        {
            *btIndex = BT_I_AUD;
            *statusAddress = StatusAddress;
            *address = DataAddress;
            return index == 0;
        }

        public override int GetBtIndex(Earside earside) => 0;

        bool IAudHeadsetStateMonitor.IsConnected => IsConnected(0);

        bool IAudHeadsetStateMonitor.IsReady => IsReady(0);

        string IAudHeadsetStateMonitor.Serial => GetSerial(0);

        string IAudHeadsetStateMonitor.GetLastConnectedSerial(Earside earside) => GetLastConnectedSerial(GetBtIndex(earside));

        int? IAudHeadsetStateMonitor.BatteryCharge => GetBatteryCharge(0);

        bool IAudHeadsetStateMonitor.EnablePairing(bool enable) => EnablePairing(1, enable);
    }
}
