/*
 * Gives a device an IProductLicense backed by the native product signature of its ProductInfo. The
 * constructor borrows that pointer, and disposal, through Dispose or the finalizer, frees nothing,
 * so the memory stays owned by ProductInfo.
 */
using Common.Interfaces.Hardware;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Tools;

namespace Hardware.CommonHardware
{
	/// <summary>
	/// AvantProductLicense class
	/// </summary>
	public class AvantProductLicense : IProductLicense
	{
		private AvantHardwareDevice m_device;
		/// <summary>
		/// Copied from ProductInfo.ProductSignature; ProductInfo's disposal frees it, not this
		/// class.
		/// </summary>
		private unsafe CProductSignature* m_productSignature;

		#region Constructors and disposing
		public unsafe AvantProductLicense(AvantHardwareDevice device)
		{
			m_device = device;
			// The cast throws InvalidCastException if the interface is implemented by a type other
			// than ProductInfo.
			ProductInfo productInfo = (ProductInfo)(device.GetInterface<IProductInfo>());
			m_productSignature = productInfo.ProductSignature;
            GC.KeepAlive(this);
		}

		~AvantProductLicense()
		{
	 		this.Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
            GC.KeepAlive(this);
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
				Dispose_Code();
			}
		}

		private void Dispose_Code()
		{
			Dispose_Members(true);
		}

		/// <summary>
		/// Dispose member variables.
		/// </summary>
		/// <param name="disposing"></param>
        private void Dispose_Members([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// everything is local code
		}

		#endregion
	} // end of AvantProductLicense class
}
