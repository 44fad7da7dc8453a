/*
 * Owns the connection to the external practice database. Connect creates the shared database
 * instance, requires it to be connected and to have a logged-in user, and keeps it in OtoAccessDb
 * for OtoAccessDatabase to take over. Disconnect and Dispose release it, and the examiner
 * accessors read from it. CreateReport is a callback assigned from outside that sessions invoke
 * while saving.
 */
using Common.Interfaces.Data;
using Common.SuiteTools;
using IA.Database.AtlasDatabase;
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace OtoAccess
{
    public class OtoAccessHelper : IOtoAccessHelper
    {
        /// <summary>
        /// This lock object is shared by all members that needs to lock between on OtoAccess and another module
        /// </summary>
        public object m_otoAccessLockObject = new object();

        public SELDAVEX.Common.DatabaseInterface.IDatabase OtoAccessDb { get; private set; }

        public Func<Common.Interfaces.Enums.ModuleId, IList<Common.Interfaces.Data.ISession>, string> CreateReport { get; set; }

        private bool m_isConnected;

        public bool IsOtoAccessInstalled
        {
            get
            {
                // An existing connection or a running Windows service counts as installed; any
                // exception, such as a missing service, counts as not installed.
                try
                {
                    if ((OtoAccessDb) != null)
                    {
                        return true;
                    }
                    var service = new ServiceController("AtlasService");
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Running:
                            return true;
                        default:
                            return false;
                    }
                }
                catch (Exception) { }
                return false;

            }
        }

        public ConnectionResult Connect()
        {
            // Repeated calls after success return at once and do not re-check the user.
            if (m_isConnected)
            {
                return ConnectionResult.Success;
            }

            try
            {
                AtlasDatabase.CreateWithoutTerminating("00000000-0000-0000-0000-000000000000"); // ApplicationGuid
            }
            catch (Exception e)
            {
                // Creation errors are only logged; the connection and user check below decides the
                // result.
                ErrorLogger.Log("OtoAccess", e);
            }
            // A CurrentUserId of 0 is treated as no logged-in user and gives NotRegistered,
            // without setting OtoAccessDb or the flag.
            if (!AtlasDatabase.Instance.IsConnected || AtlasDatabase.Adapter.Service.CurrentUserId == 0)
            {
                return ConnectionResult.NotRegistered;
            }
            OtoAccessDb = AtlasDatabase.Instance;
            m_isConnected = OtoAccessDb.IsConnected;

            return ConnectionResult.Success;
        }

        public IDatabase CreateDatabase()
        {
            return new OtoAccessDatabase(this);
        }
        public void Disconnect()
        {
            // Does nothing unless Connect succeeded. The database is disconnected and dropped so
            // that the next Connect creates it again.
            if (m_isConnected)
            {
                m_isConnected = false;
                if (OtoAccessDb != null)
                {
                    OtoAccessDb.Disconnect();
                    OtoAccessDb = null;
                }
            }
        }
        public void Dispose()
        {
            Disconnect();
            // After Dispose the lock object is null, and locking on null throws
            // ArgumentNullException.
            m_otoAccessLockObject = null;
        }

        public string GetExaminerName()
        {
            // Requires a connection; with OtoAccessDb null this throws NullReferenceException.
            return OtoAccessDb.SelectedExaminer.Name;
        }

        public Guid GetExaminerGuid()
        {
            return OtoAccessDb.SelectedExaminer.UniqueId;
        }
    }

}
