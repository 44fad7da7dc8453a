/*
 * Holds serial-port settings under the Impedance module: COM port, baud rate, parity and XON/XOFF
 * flow control, all shown under the GSI39 group. Unlike ImpSettings it carries no UserSpecific
 * attribute.
 */
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Impedance
{
    [SettingFlags(ModuleId.Impedance)]
    public class GSI39Settings : RootSettings
    {
        /// <summary>
        /// No default port: PortName stays null until one is picked from the list the resolver
        /// supplies or is loaded.
        /// </summary>
        private string m_portName;
        private int m_baudRate = 115200;
        /// <summary>
        /// Defaults to 8 data bits with no parity; the offered choices are limited to the four
        /// listed values.
        /// </summary>
        private Parity m_parity = Parity.Eight_Bits_No_Parity;
        private bool m_xOn_xOff = false;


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

        [Group(nameof(StringTable.GSI39_Group))]
        [Label(nameof(StringTable.Parity_Desc))]
        [AvailableValues(Parity.Eight_Bits_No_Parity, Parity.Seven_Bits_Eveb_Parity, Parity.Seven_Bits_Odd_Parity, Parity.Seven_Bits_SPC_Parity)]
        public Parity Parity
        {
            get { return m_parity; }
            set { SetProperty(value, ref m_parity); }
        }

        [Group(nameof(StringTable.GSI39_Group))]
        [Label(nameof(StringTable.XOnXOff_Desc))]
        public bool XOnXOff
        {
            get { return m_xOn_xOff; }
            set { SetProperty(value, ref m_xOn_xOff); }
        }
    }
}
