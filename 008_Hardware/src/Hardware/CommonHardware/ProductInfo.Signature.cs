using System;
using Common.Interfaces.Core.Common;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of ProductInfo: reading the signature from the device and the product text.
    /// </summary>
    public partial class ProductInfo
    {
        /// <summary>
        /// Holds a signature from here on: the one the device reports, or a blank one when the
        /// device cannot be read. Bit n of the signature's features, of its licensing and of the
        /// preset features allows the AUD feature numbered n; every other AUD feature is denied.
        /// </summary>
        protected virtual unsafe void Initialize(CModeSwitch* modeSwitch, ProductType[] productTypes, int presetFeatures)
        {
            m_modeSwitch = modeSwitch;
            m_productTypes = productTypes;
            m_presetFeatures = presetFeatures;
            m_productSignature = CProductSignature.Create();
            if (modeSwitch != null)
                modeSwitch->ReadSignature(m_productSignature);
            m_featureControl = new FeatureControl();
            uint granted = m_productSignature->Features | m_productSignature->Licensing | (uint)presetFeatures;
            foreach (AudFeature feature in Enum.GetValues(typeof(AudFeature)))
            {
                if ((granted & (1u << (int)feature)) != 0)
                    m_featureControl.Allow(feature);
                else
                    m_featureControl.Deny(feature);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Fills the held signature and writes it to the device (see WriteProductInfo); the
        /// serial is cut to the signature's length. The flags are the caller's.
        /// </summary>
        public virtual unsafe bool Write(byte productId, uint options, uint features, string serial, uint license, uint oem, string flags)
        {
            if (!CanWrite)
                return false;
            m_productSignature->ProductCode = productId;
            m_productSignature->Options = options;
            m_productSignature->Features = features;
            m_productSignature->Licensing = license;
            m_productSignature->OEM = oem;
            if (serial != null)
            {
                sbyte* target = (sbyte*)m_productSignature + 26;
                int length = Math.Min(serial.Length, CProductSignature.SerialLength - 1);
                for (int i = 0; i < length; i++)
                    target[i] = (sbyte)serial[i];
                target[length] = 0;
            }
            bool written = WriteProductInfo();
            GC.KeepAlive(this);
            return written;
        }

        /// <summary>
        /// Short format: product types and serial, e.g. "AUD/REM 1234". Long format: one line per
        /// signature field. Null when no signature is held.
        /// </summary>
        public virtual unsafe string GetText(bool longFormat)
        {
            string serial = Serial;
            if (serial == null)
                return null;

            string products = m_productTypes != null ? string.Join("/", m_productTypes) : string.Empty;
            if (!longFormat)
                return (products + " " + serial).Trim();

            return string.Format("Product: {0}\nSerial: {1}\nProduct code: {2:X8}\nFeatures: {3:X8}\nOptions: {4:X8}\nOEM: {5:X8}\nLicensing: {6:X8}",
                products, serial, ProductCode, Features, Options, OEM, Licensing);
        }
    }
}
