/*
 * Declares a parameterless bool delegate and a hardware-device interface. The interface adds a
 * native mode-switch pointer plus calls keyed by btIndex for the last connected serial, connection
 * notices and power.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces;
using Common.SuiteTools;

using File = System.IO.File;

internal delegate bool OnWriteDelegate();

namespace Hardware.CommonHardware
{
    public interface IBtHardwareDevice : IHardwareDevice
    {
        unsafe CModeSwitch* ModeSwitch { get; }
        bool SetLastConnectedSerial(int btIndex, string serial);
        string GetLastConnectedSerial(int btIndex);
        void OnBtConnected(int btIndex, bool isConnected);
        void TurnBtPower(int btIndex, bool powerOn);
    }
}
