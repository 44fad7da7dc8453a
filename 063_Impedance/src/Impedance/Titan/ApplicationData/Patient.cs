/*
 * Patient record that SetPatientAsync in WebApiClient sends as JSON with Newtonsoft defaults, so
 * each Sessions byte array goes out as a base64 string. A null Guid is sent as a JSON null.
 */
using System;
using System.Collections.Generic;

namespace Impedance.Titan.ApplicationData
{
    public class Patient
    {
        #region members
        #endregion

        #region properties

        public Guid? Guid { get; set; }
        public string PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime BirthDate { get; set; }
        public List<byte[]> Sessions { get; set; }

        #endregion

        #region constructors
        #endregion
    }
}
