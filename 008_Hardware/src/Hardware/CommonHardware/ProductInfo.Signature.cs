using System;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of ProductInfo: reading the signature from the device and the product text.
    /// </summary>
    public partial class ProductInfo
    {
        /// <summary>
        /// Holds a signature from here on: the one the device reports, or a blank one when the
        /// device cannot be read.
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
            GC.KeepAlive(this);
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
