/*
 * Holds the product data for an AWRC device and writes its product signature to hardware through
 * the native mode switch.
 */
using System;
using System.Runtime.InteropServices;

using Common.Interfaces;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

using Hardware.CommonHardware;


namespace Hardware.AWRCHardware
{
	public partial class AWRCProductInfo : ProductInfo, IProductInfo
	{
		/// <summary>
		/// Reads the signature through the session of the device.
		/// </summary>
		unsafe public AWRCProductInfo(AWRC device, string deviceId, ProductType[] productTypes, int presetFeatures)
			: base(deviceId, device.ModeSwitch, productTypes, presetFeatures)
		{
			m_device = device;
		}

		/// <summary>
		/// Writes only with a mode switch and supervisor access; otherwise it returns false without
		/// touching the device.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe protected override bool WriteProductInfo()
		{
			if (this.m_modeSwitch != null && HaveSupervisorAccess)
			{
				bool result = NativeMethods.WriteProductSignature((CModeSwitch*) m_modeSwitch, (CProductSignature*) m_productSignature);
				GC.KeepAlive(this);
				return result;
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected bool WriteProbeData(int side)
		{
			return false;
		}

		private AWRC m_device;
	}
}
