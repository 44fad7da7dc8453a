/*
 * Narrows IBtStateMonitor to one headset, so state, serial and battery are read without an index
 * and pairing is switched by a bool.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IAudHeadsetStateMonitor : IBtStateMonitor
    {
        bool IsConnected { get; }
        bool IsReady { get; }
        string Serial { get; }
        string GetLastConnectedSerial(Earside earside);

        int? BatteryCharge { get; }
        bool EnablePairing(bool enable);
    }
}
