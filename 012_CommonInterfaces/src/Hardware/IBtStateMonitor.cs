using System;

using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Tracks Bluetooth headset modules by index; the earside and index mapping is a bit-0 rule.
    /// </summary>
    public interface IBtStateMonitor
    {
        public enum StateChange
        {
            IsConnected,
            IsReady,
            Battery,
            LowBatteryShutdown,
            Modified,
            HardwareError
        };

        /// <summary>
        /// Converts an ear side to a module index; GetEarside does the reverse and returns null
        /// when unknown.
        /// </summary>
        int GetBtIndex(Earside earside);
        Earside? GetEarside(int index);

        bool IsActive { get; set; }

        //
        // Determines the earside device relation
        //   returned bit 0 set means 'right', which is controlled by the hardware
        //   returned bit 0 not set means 'left', which is controlled by the software
        // 
        // => default: 0 = left, 1 = right
        //
        ////  10 or 11  int  BtInfo(int index)
        ////   returns bitwise info about bt module
        ////   bit  0:  is hardware for right ear  (not set = left ear)
        ////   bit  1:  is connected
        ////   bit  2:  is ready
        bool IsConnected(int index);
        /// <summary>
        /// Index arguments use the same numbering as GetBtIndex.
        /// </summary>
        bool IsReady(int index);
        string GetSerial(int index);
        string GetLastConnectedSerial(int index);

        /// <summary>
        /// Null when the charge is not known.
        /// </summary>
        int? GetBatteryCharge(int index);

        bool IsPairingSupported { get; }
        bool ShowPairing(); //Show pairing dialog from HeadsetSelector
        
        //
        // Enables or disables pairing target (called from pairing dialog)
        //
        // index: bit mask
        //   bit  0:  0 = no device,  1 = right  (bit 0 means 'right', which is controlled by the hardware)
        //   bit  1:  0 = no device,  1 = left   (bit 0 not set means 'left', which is controlled by the software)
        //
        // => default: 0 = left, 1 = right
        //
        // To disable both, specify -1
        //   -1        int      BtInfoEnable(int index, Boolean enable)
        //   returns previous enable state
        bool EnablePairing(int btIndexBitMask, bool enable);

        /// <summary>
        /// Raised with the kind of change, the module index, its ear side if known, and the sender.
        /// </summary>
        event Action<StateChange, int, Earside?, IBtStateMonitor> StateChanged;

        void DebugCommand(string command, params object[] args);
    }
}
