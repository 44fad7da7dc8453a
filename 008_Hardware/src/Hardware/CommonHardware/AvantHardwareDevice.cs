/*
 * Wraps a routed hardware device that serves one or more product types, and builds its ProductInfo
 * from the native mode switch only when first needed. GetProductInfo builds that object only when
 * an OpenDeviceHelper reports the device open and ModeSwitch is non-null, then caches it.
 * DeviceData, GetText, LongSerial and the feature-control and license getters all go through that
 * cache. The IsOpen setter gives the cached ProductInfo the mode switch when the device opens and
 * clears it when it closes. Device change and error callbacks passed to the native mode switch end
 * in raise_DeviceError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core.Common;
using Common.SuiteTools;
using Tools;

namespace Hardware.CommonHardware
{
	/// <summary>
	/// AvantHardwareDevice class
	/// </summary>
	public abstract partial class AvantHardwareDevice : BaseRoutedHardwareDevice
	{
		#region Protected fields

		/// <summary>
		/// Product types given to the constructor; passed to each ProductInfo that
		/// CreateProductInfo builds.
		/// </summary>
		protected ProductType[] m_productTypes;
		/// <summary>
		/// Cache filled by GetProductInfo; it stays null until the device is open with a mode
		/// switch, so every lookup retries until then.
		/// </summary>
		protected ProductInfo m_productInfo;
		protected IFeatureControl m_featureControl;
		protected IProductLicense m_productLicense;
		protected bool m_isQuickOpen;
		/// <summary>
		/// Native mode switch pointer; ProductInfo receives it when created and again through the
		/// IsOpen setter.
		/// </summary>
		protected unsafe CModeSwitch* m_modeSwitch;
		/// <summary>
		/// Passed unchanged to the ProductInfo constructor; starts at 0.
		/// </summary>
		protected int m_presetFeatures;
		private bool m_isOpen;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public unsafe AvantHardwareDevice(IHardware hardware, ProductType productType)
			: base(hardware)
		{
			m_productTypes = null;
			m_productInfo = null;
			m_featureControl = null;
			m_productLicense = null;
		    m_isQuickOpen = false;
			m_modeSwitch = null;
			m_presetFeatures = 0;
			m_isOpen = false;

		    // If the assignment throws, the finally block disposes the base before the exception
		    // leaves the constructor.
		    bool ok = false;
            try
            {
                m_productTypes = new[] { productType };
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    base.Dispose(true);
                }
            }
		}

        /// <summary>
        /// Stores the caller's array without copying, so later changes to it show through
        /// ProductTypes; calling with no product types gives an empty array.
        /// </summary>
        public unsafe AvantHardwareDevice(IHardware hardware, params ProductType[] productTypes)
            : base(hardware)
        {
            m_productTypes = null;
            m_productInfo = null;
            m_featureControl = null;
            m_productLicense = null;
            m_isQuickOpen = false;
            m_modeSwitch = null;
            m_presetFeatures = 0;
            m_isOpen = false;

            bool ok = false;
            try
            {
                m_productTypes = productTypes;
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    base.Dispose(true);
                }
            }
        }

		#region Public methods

		public override HardwareCaps Capabilities => HardwareCaps.CanReadDeviceData;

		/// <summary>The products the device serves (its driver names them)</summary>
		public IList<ProductType> ProductTypes => m_productTypes;

	    public virtual Common.Interfaces.Hardware.AudioFormat DefaultAudioFormat => null;

	    /// <summary>
	    /// Copies five signature fields into a new AvantDeviceData on each read, so callers get a
	    /// snapshot; null while no ProductInfo can be built.
	    /// </summary>
	    public override object DeviceData
		{
			get
			{
				ProductInfo productInfo =  this.GetProductInfo();
				if (productInfo == null)
				{
					return null;
				}
                
				AvantDeviceData deviceData = new AvantDeviceData();
				deviceData.ProductCode = productInfo.ProductCode;
				deviceData.Features = productInfo.Features;
				deviceData.Options = productInfo.Options;
				deviceData.OEM = productInfo.OEM;
				deviceData.Licensing = productInfo.Licensing;
			    GC.KeepAlive(this);
			    return deviceData;
			}
		}

        /// <summary>
        /// Only records the quick-open flag and reports success; IsOpen is left as it was.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
		public override bool Open([MarshalAs(UnmanagedType.U1)] bool quickOpen)
		{
		    m_isQuickOpen = quickOpen;
			return true;
		}

		/// <summary>
		/// Create mode switch
		/// </summary>
        /// <returns>mode switch if created, otherwize null</returns>
        public virtual unsafe CModeSwitch* CreateModeSwitch(string deviceId)
		{
			if (deviceId == null)
			{
				GC.KeepAlive(this);
				return null;
			}

			DeviceChangeDelegate onChange = OnDeviceChange;
			DeviceErrorDelegate onError = OnDeviceError;
			return CreateModeSwitch(deviceId, onChange, onError);
		}

		#endregion

		#region Public properties

		public sealed override unsafe bool IsOpen
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_isOpen;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Acts only on a real change: opening gives the cached ProductInfo the mode switch
				// and closing sets it to null, so WriteProductInfo returns false while closed.
				if (m_isOpen != value)
				{
					m_isOpen = value;
					if (m_productInfo != null)
					{
						m_productInfo.ModeSwitch = (value) ? m_modeSwitch : null;
					}
                    GC.KeepAlive(this);
				}
			}
		}

		#endregion

		#region IHardwareDevice interface

		/// <summary>
		/// Serves the three product interfaces from the lazy getters below, which may return null;
		/// any other T goes to the base.
		/// </summary>
		public override T GetInterface<T>()
		{
			if (typeof(T) == typeof(IProductInfo))
			{
                GC.KeepAlive(this);
				return (T)(IProductInfo) GetProductInfo();
			}
			if (typeof(T) == typeof(IFeatureControl))
			{
				GC.KeepAlive(this);
				return (T)(IFeatureControl)GetFeatureControl();
			}
			if (typeof(T) == typeof(IProductLicense))
			{
                GC.KeepAlive(this);
				return (T)(IProductLicense)GetProductLicense();
			}
			return base.GetInterface<T>();
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Virtual so subclasses can supply the mode switch; GetProductInfo and CreateProductInfo
		/// read it here rather than from the field.
		/// </summary>
		public virtual unsafe CModeSwitch* ModeSwitch => m_modeSwitch;

	    /// <summary>
	    /// Null when ProductInfo or its text is null. Extra text is joined by a newline in long
	    /// format and by ", " in short format: "A" with extra "B" gives "A, B".
	    /// </summary>
	    public override string GetText([MarshalAs(UnmanagedType.U1)] bool longFormat)
		{
			ProductInfo productInfo = this.GetProductInfo();
			if (productInfo == null)
			{
				return null;
			}
			string text = productInfo.GetText(longFormat);
			if (text == null)
			{
                GC.KeepAlive(this);
                return null;
			}
			string extraText = GetExtraText(longFormat);
			if (extraText != null)
			{
				if (longFormat)
				{
					text += "\n";
				}
				else
				{
					text += ", ";
				}
				text += extraText;
			}
            GC.KeepAlive(this);
			return text;
		}

		public override string LongSerial
		{
            get
            {
                // Needs both m_hardware and its Device; the result is the short form of
                // IProductInfo.GetText.
                if (this.m_hardware != null && this.m_hardware.Device != null)
                {
                    IProductInfo ipi = this.GetInterface<IProductInfo>();
                    string result;
                    if (ipi != null)
                        result = ipi.GetText(false);
                    else
                        result = null;
                    GC.KeepAlive(this);
                    return result;
                }
                GC.KeepAlive(this);
                return null;
			}
		}

		/// <summary>
		/// Create product info object
		/// </summary>
		protected virtual unsafe ProductInfo CreateProductInfo()
		{
            int presetFeatures = m_presetFeatures;
			ProductType[] productTypes = m_productTypes;
			return new ProductInfo(m_hardware.Id, ModeSwitch, productTypes, presetFeatures);
		}

		/// <summary>
		/// A failed attempt caches nothing, so a later call tries again; the helper is disposed
		/// when the using block ends, after CreateProductInfo has run.
		/// </summary>
		protected virtual unsafe ProductInfo GetProductInfo()
		{
			if (m_productInfo != null)
			{
				return m_productInfo;
			}
			using (OpenDeviceHelper oh = new OpenDeviceHelper(this))
			{
				if (oh.IsOpen && ModeSwitch != null)
				{
                    m_productInfo = CreateProductInfo();
					return m_productInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// Caches only a non-null result, so a null result is retried on each call.
		/// </summary>
		protected virtual IFeatureControl GetFeatureControl()
		{
			if (m_featureControl != null) 
			{
				return m_featureControl;
			}
			ProductInfo productInfo = this.GetProductInfo();
			if (productInfo != null)
			{
				m_featureControl = productInfo.FeatureControl;
			}
            GC.KeepAlive(this);
			return m_featureControl;
		}

		protected virtual IProductLicense GetProductLicense()
		{
			if (m_productLicense != null) 
			{
				return m_productLicense;
			}
			ProductInfo productInfo = this.GetProductInfo();
			if (productInfo != null)
			{
				// Built only once a ProductInfo exists, because the license constructor reads that
				// object's signature through GetInterface<IProductInfo>.
				m_productLicense = new AvantProductLicense(this);
			}
			return m_productLicense;
		}

        protected void OnDeviceChange([MarshalAs(UnmanagedType.U1)] bool addedOrRemoved)
		{
			// A removal raises a device error with code 1167 and no message; an addition is
			// ignored.
			if (!addedOrRemoved) // RemoveComplete
			{
				raise_DeviceError(1167u, null);
			}
		}

		/// <summary>
		/// Bound as the native error callback in CreateModeSwitch; passes code and message through
		/// unchanged.
		/// </summary>
		protected void OnDeviceError(uint code, string message)
		{
			raise_DeviceError(code, message);
		}

		protected virtual void OnError(uint code, string message)
		{
			raise_DeviceError(code, message);
		}

		/// <summary>
		/// Hook for GetText; a non-null result is appended after the product text.
		/// </summary>
		protected virtual string GetExtraText([MarshalAs(UnmanagedType.U1)] bool longFormat)
		{
			return null;
		}

		#endregion

	} // end of AvantHardwareDevice
}

/// <summary>
/// AvantDeviceData class, holds interpreted but undecoded device data
///	provides quick access to key areas of device data structure
/// </summary>
public class AvantDeviceData
{
	public uint ProductCode;	/// Product code 
	public uint Features;		/// Features
	public uint Options;		/// Options
	public uint OEM;			/// OEM		
    public uint Licensing;      /// Licensing
}
