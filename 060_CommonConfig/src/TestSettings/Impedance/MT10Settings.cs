/*
 * Holds a serial-port name and baud rate under the Impedance module, with the same choices and
 * defaults as the matching GSI39Settings properties but without parity or flow-control options.
 */
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Impedance
{
    [SettingFlags(ModuleId.Impedance)]
    public class MT10Settings:RootSettings
    {
        private string m_portName;
        private int m_baudRate = 115200;

        /// <summary>
        /// Reuses the GSI39 group key, so these properties appear under the same group heading as
        /// GSI39Settings.
        /// </summary>
        [Group(nameof(StringTable.GSI39_Group))]
        [Label(nameof(StringTable.Comport_Desc))]
        [AvailableValuesResolver("Common.Config.Helpers.AvailableCOMPorts")]
        [View(ViewType.ComboBox)]
        public string PortName
        {
            get { return m_portName; }
            set { SetProperty(value, ref m_portName); }
        }

        [Group(nameof(StringTable.GSI39_Group))]
        [Label(nameof(StringTable.BaudRate_Desc))]
        [AvailableValues(115200, 57600, 38400, 19200, 9600, 4800)]
        [View(ViewType.ComboBox)]
        public int BaudRate
        {
            get { return m_baudRate; }
            set { SetProperty(value, ref m_baudRate); }
        }
    }
}
