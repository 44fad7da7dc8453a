/*
 * Ties a device to a using block, so code can check IsOpen while the helper lives; GetProductInfo
 * builds product data only when the helper reports the device open. Explicit disposal and the
 * finalizer both end in Dispose_Members, and Dispose suppresses finalization afterwards.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
	/// <summary>
	/// OpenDeviceHelper - make sure the device is open instead of starting with try block, except empty block, finally block.
	/// </summary>
	public partial class OpenDeviceHelper : IDisposable
	{
		private IHardwareDevice m_device;
		private bool m_own;

		#region Constructors

		/// <summary>
		/// Chains to the two-argument constructor with true as the second argument.
		/// </summary>
		public OpenDeviceHelper(IHardwareDevice device)
			: this(device, true)
		{
		}
		~OpenDeviceHelper()
		{
			Dispose(false);
		}
		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
            GC.KeepAlive(this);
		}

		#endregion

		#region Public methods and properties

		public bool IsOpen
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
                // Reports the wrapped device's own IsOpen state at the time of the call.
                bool open = m_device.IsOpen;
                GC.KeepAlive(this);
                return open;
			}
		}

        [HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Dispose_Code();
			}
			else
			{
				Dispose_Members();
			}
		}

		private void Dispose_Code()
		{
			Dispose_Members();
		}
		#endregion
	} // end of OpenDeviceHepler class
}
