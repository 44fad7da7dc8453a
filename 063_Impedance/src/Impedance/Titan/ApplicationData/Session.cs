/*
 * Session record that WebApiClient.GetSessionsAsync builds from the API's JSON list. Each one ties
 * a patient, module and application by their Guids to a creation date and a version string.
 */
using System;

namespace Impedance.Titan.ApplicationData
{
    public class Session
    {
        #region members
        #endregion

        #region properties

        public int Index { get; set; }

        public Guid PatientGuid { get; set; }

        public Guid ModuleGuid { get; set; }

        public Guid ApplicationGuid { get; set; }

        public DateTime CreateDate { get; set; }

        public string Version { get; set; }

        #endregion

        #region constructors
        #endregion

        #region methods
        #endregion
    }
}
