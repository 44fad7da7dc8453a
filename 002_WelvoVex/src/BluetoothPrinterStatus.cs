/*
 * Holds a snapshot of printer-link state as plain settable flags, addresses and a class code.
 * Nothing here computes or checks values, so keeping the flags consistent with each other is up to
 * whoever fills it.
 */
using System;

namespace WelvoVex
{
	public class BluetoothPrinterStatus
	{
        public Boolean Enabled { get; set; }
		public Boolean ChipWorking { get; set; }
		public Boolean StackActive { get; set; }
		public Boolean DeviceFound { get; set; }
		public Boolean PrinterFound { get; set; }
		public Boolean PrinterConnected { get; set; }
		public Boolean PaperMissing { get; set; }
		public Boolean PaperAlmostMissing { get; set; }
		public String LocalAddress { get; set; }
		public String RemoteAddress { get; set; }
		public Int32 RemoteDeviceCOD { get; set; }
	}
}
