/*
 * Wraps a native product signature and mode switch for one device. Signature fields are read
 * straight from native memory on every call. Writing back needs both the mode switch and a
 * supervisor key, and enters production mode before the signature is written. Disposal, whether
 * explicit or by finalizer, frees the signature and clears the pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core.Common;
using Tools;

namespace Hardware.CommonHardware
{
	// ProductInfo class
	public partial class ProductInfo : IProductInfo, IDisposable
	{
		#region Protected fields

		/// <summary>
		/// Set by AvantHardwareDevice.IsOpen to the device's mode switch while open and to null
		/// when closed.
		/// </summary>
		protected unsafe CModeSwitch* m_modeSwitch;		// for read/write changes
		/// <summary>
		/// Owned here and freed in Dispose_Members; AvantProductLicense keeps a copy of this
		/// pointer without freeing it.
		/// </summary>
		protected unsafe CProductSignature* m_productSignature;
		protected string m_deviceId;					// device id for diagnostic only

		protected ProductType[]	m_productTypes;			// supported product types
		protected IFeatureControl m_featureControl;
		protected int m_presetFeatures;					// preset features
		protected string m_licenseText;					// license text

		#endregion


		#region Constructors and destructor

		public unsafe ProductInfo(string deviceId, CModeSwitch* modeSwitch, ProductType productType, int presetFeatures)
		{
			m_deviceId = deviceId;
			Initialize(modeSwitch, new[]{productType}, presetFeatures);
		}

		public unsafe ProductInfo(string deviceId, CModeSwitch* modeSwitch, ProductType[] productTypes, int presetFeatures)
		{
			m_deviceId = deviceId;
			Initialize(modeSwitch, productTypes, presetFeatures);
		}

		/// <summary>
		/// Copies the null-terminated UTF-16 id into a managed string, then chains to the string
		/// constructor.
		/// </summary>
		public unsafe ProductInfo(char* deviceId, CModeSwitch* modeSwitch, ProductType productType, int presetFeatures)
			: this(new string(deviceId), modeSwitch, productType, presetFeatures)
		{
		}

		public unsafe ProductInfo(char* deviceId, CModeSwitch* modeSwitch, ProductType[] productTypes, int presetFeatures)
			: this(new string(deviceId), modeSwitch, productTypes, presetFeatures)
		{
		}

		~ProductInfo()
		{
			this.Dispose(false);
		}

		#endregion

		#region Public methods

		public unsafe CProductSignature* ProductSignature => m_productSignature;
	    public unsafe CModeSwitch* ModeSwitch
	    {
	        get => m_modeSwitch;
	        set => m_modeSwitch = value;
	    }
	    public virtual string DeviceId => m_deviceId;

	    /// <summary>
	    /// Reads a null-terminated byte string that starts 26 bytes into the signature; null when
	    /// there is no signature.
	    /// </summary>
	    public virtual unsafe string Serial => m_productSignature == null ? null :
	        new string((sbyte*) m_productSignature + 26);

	    /// <summary>
	    /// Each read dereferences the native signature, so values reflect its current contents.
	    /// </summary>
	    public virtual unsafe uint ProductCode => m_productSignature->ProductCode;
	    public virtual unsafe uint Features => m_productSignature->Features;
	    public virtual unsafe uint Options => m_productSignature->Options;
	    public virtual unsafe uint OEM => m_productSignature->OEM;
	    public virtual unsafe uint Licensing => m_productSignature->Licensing;

	    public virtual string LicensingText => m_licenseText;

	    public static bool HaveSupervisorAccess => SupervisorKey.HaveSupervisor;
	    
	    public IFeatureControl FeatureControl => m_featureControl;

	    public virtual unsafe bool CanWrite
		{
			get
			{
				// Does not check the mode switch, so this can be true while WriteProductInfo still
				// returns false because the device is closed.
				bool canWrite = m_productSignature != null && SupervisorKey.HaveSupervisor;
				GC.KeepAlive(this);
                return canWrite;
			}
		}

		/// <summary>
		/// Write product signature to the device
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual unsafe bool WriteProductInfo()
		{
			// Returns false without a mode switch or supervisor key, or when EnterProdMode fails;
			// returns true once WriteSignature has been called.
			if (m_modeSwitch != null && SupervisorKey.HaveSupervisor)
			{
			    if (!m_modeSwitch->EnterProdMode(m_productSignature))
			    {
			        GC.KeepAlive(this);
			        return false;
			    }
                m_modeSwitch->WriteSignature(m_productSignature);
                GC.KeepAlive(this);
                return true;
			}
			GC.KeepAlive(this);
			return false;
		}

		#endregion

		#region IDisposable

        [HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches run the same cleanup, so finalization frees the signature too.
			if (disposing)
			{
				Dispose_Code();
			}
			else
			{
				Dispose_Code();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
            GC.KeepAlive(this);
		}

		private void Dispose_Code()
		{
			Dispose_Members(true);
		}

		/// <summary>
		/// Dispose class members
		/// </summary>
		/// <param name="disposing"></param>
		private unsafe void Dispose_Members(bool disposing)
		{
			// delete member data
			if (m_productSignature != null)
			{
                // The null check and the reset make a second dispose skip the free.
                CMemory.free(m_productSignature, 136);
			    m_productSignature = null;
			}
		}
		#endregion
	} // end of ProductInfo class
}
