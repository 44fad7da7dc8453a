/*
 * Holds one postal and contact address: street lines, city, zip code, state, municipality, country
 * name and numeric country id, home and mobile phone, and email. Every setter hands the value and
 * its backing field by ref to the inherited SetProperty, so all writes go through the same
 * base-class path. Clone builds a fresh instance and fills it from this one through
 * CloneHelper.Copy. It returns the copy through the IAddress interface.
 */
using System;
using Common.Interfaces.Data;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>
    /// Address
    /// </summary>
    public class Address : PropertyChangeHelper, IAddress 
    {
        #region Members
        private String m_address1;
        private String m_address2;
        private String m_city;
        private String m_zipCode;
        private String m_state;
        private String m_municipal;
        private String m_country;
        private String m_homePhone;
        private String m_mobilePhone;
        private String m_email;
        /// <summary>
        /// Numeric country id kept apart from the Country text; as an Int32 it reads 0 until set.
        /// </summary>
        private Int32 m_countryId;
        #endregion


        #region Properties
        public String Address1
        {
            get { return m_address1; }
            set { SetProperty(value, ref m_address1); }
        }

        public String Address2
        {
            get { return m_address2; }
            set { SetProperty(value, ref m_address2); }
        }

        public String City
        {
            get { return m_city; }
            set { SetProperty(value, ref m_city); }
        }

        public String ZipCode
        {
            get { return m_zipCode; }
            set { SetProperty(value, ref m_zipCode); }
        }

        public String State
        {
            get
            {
                return m_state;
            }
            set { SetProperty(value, ref m_state); }
        }

        public String Municipal
        {
            get { return m_municipal; }
            set { SetProperty(value, ref m_municipal); }
        }

        public String Country
        {
            get
            {
                return m_country;
            }
            set { SetProperty(value, ref m_country); }
        }

        public String HomePhone
        {
            get { return m_homePhone; }
            set { SetProperty(value, ref m_homePhone); }
        }

        public String MobilePhone
        {
            get { return m_mobilePhone; }
            set { SetProperty(value, ref m_mobilePhone); }
        }

        public String Email
        {
            get { return m_email; }
            set { SetProperty(value, ref m_email); }
        }

        public Int32 CountryId
        {
            get { return m_countryId; }
            set { SetProperty(value, ref m_countryId); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new Address filled by CloneHelper.Copy from this one.
        /// </summary>
        public IAddress Clone()
        {
            // Holds the lock on this instance for the whole copy, so code that also locks this
            // object cannot interleave with it.
            lock (this)
            {
                return CloneHelper.Copy(this, new Address());
            }

        }
        #endregion
    }
}
