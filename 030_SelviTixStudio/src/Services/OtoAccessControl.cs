/*
 * Loads an optional OtoAccess helper by reflection, shares it through static state, and opens
 * databases through it. GetHelper creates the helper once and reuses it. IsOtoAccessAvailable and
 * OtoAccessHelper both go through that shared helper. ConnectToOtoAccess marks the service
 * available after any accepted connection. DisconnectFromOtoAccess disposes the helper so the next
 * call loads a fresh one, but the cached availability answer is kept.
 */
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using System;
using System.Reflection;

namespace SelviTix.Studio.Services
{
     public class OtoAccessControl
    {
        #region Public Properties

        public static IConfiguration Configuration { get; set; }

        public static bool IsOtoAccessAvailable
        {
            get
            {
                // The answer is worked out once, and a later disconnect does not reset it.
                if (m_otoAccessAvailable.HasValue)
                {
                    return m_otoAccessAvailable.Value;
                }

                // Actually try to get OtoAccess Helper
                var helper = GetHelper();
                // A helper that loads but reports OtoAccess as not installed also counts as
                // unavailable.
                m_otoAccessAvailable = helper != null && helper.IsOtoAccessInstalled;
                return m_otoAccessAvailable.Value;
            }
        }

        /// <summary>
        /// Returns null when the helper is missing or the connection is NotRegistered, Failed or
        /// Undefined (no result yet). Every other result returns the database and marks the service available.
        /// </summary>
        public static IDatabase ConnectToOtoAccess(DatabaseSettings dbSettings = null)
        {
            var helper = GetHelper();
            if (helper == null)
                return null;

            m_databaseSettings = dbSettings;
            // Each call asks the helper for a database and connects it, and this class keeps no
            // reference to the object it returns.
            var database = helper.CreateDatabase();
            var result = database.Connect();

            switch (result)
            {
                case ConnectionResult.NotRegistered:
                case ConnectionResult.Failed:
                case ConnectionResult.Undefined:
                    return null;
            }

            m_otoAccessAvailable = true;
            return database;
        }

        public static void DisconnectFromOtoAccess()
        {
            if (m_otoAccessHelper != null)
            {
                m_otoAccessHelper.Dispose();
                m_otoAccessHelper = null;
            }
        }

        public static IOtoAccessHelper OtoAccessHelper => m_otoAccessHelper ?? (m_otoAccessHelper = GetHelper());

        #endregion //Public Properties

        #region Private Methods

        /// <summary>
        /// Returns the cached helper if there is one. Otherwise it loads the OtoAccess assembly and
        /// creates OtoAccess.OtoAccessHelper. A failed load or creation is swallowed, so callers
        /// get null and never an exception.
        /// </summary>
        private static IOtoAccessHelper GetHelper()
        {
            if(m_otoAccessHelper != null)
            {
                return m_otoAccessHelper;
            }
            try
            {
                m_otoAccessHelper = Activator.CreateInstance(Assembly.Load("OtoAccess").GetType("OtoAccess.OtoAccessHelper")) as IOtoAccessHelper;
                // A type that exists but does not implement IOtoAccessHelper fixes availability to
                // false. A thrown exception leaves availability unset for the property to decide.
                if (m_otoAccessHelper == null)
                {
                    m_otoAccessAvailable = false;
                }

                return m_otoAccessHelper;
            }
            catch
            {
                //ignore           
            }
            return null;
        }

        #endregion //Private Methods

        #region Private Members

        private static bool? m_otoAccessAvailable;
        private static IOtoAccessHelper m_otoAccessHelper;
        private static DatabaseSettings m_databaseSettings;
        #endregion //Private Members
    }
}
