// Stand-in for the HIMSA Noah module SDK (Himsa.Noah.Modules): a module's link to the Noah practice program,
// which keeps the patients, their sessions and the actions (measurements) stored in them, the logged-in user,
// and the registration of modules. Noah is not rebuilt: here no Noah is installed or running, so no module
// connects and nothing is registered, unless a test's own call gives an installation (Installation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Himsa.Noah.Modules
{
    /// <summary>
    /// What the installed Noah tells about itself.
    /// </summary>
    public class NoahProperties
    {
        public Version Version { get; set; }
        /// <summary>Largest public or private data block an action may hold, in bytes</summary>
        public int MaxBigBlobSize { get; set; }
        /// <summary>The patient selected in Noah, or null</summary>
        public Patient CurrentPatient { get; set; }
        /// <summary>The user logged in to Noah</summary>
        public string UserName { get; set; }
        public Guid UserGuid { get; set; }
        /// <summary>Names of the registered modules by manufacturer and module id</summary>
        public IDictionary<(short, short), string> RegisteredModules { get; } = new Dictionary<(short, short), string>();
        /// <summary>The IMC link Noah opens to the module it starts for a fitting program, or null</summary>
        public object ImcClient { get; set; }
    }

    /// <summary>
    /// Kind of data an action holds: the data type code and the format of its public data.
    /// </summary>
    public class DataType
    {
        public short Code { get; set; }
        public short Format { get; set; }
        public short FormatExt { get; set; }
    }

    /// <summary>
    /// One stored measurement: public data readable by every module, private data for its own module.
    /// </summary>
    public class Action
    {
        private byte[] m_publicData;
        private byte[] m_privateData;

        public int Id { get; set; }
        public DateTime ActionGroup { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        /// <summary>The module that wrote the action</summary>
        public int ModuleId { get; set; }
        public short DeviceType { get; set; }
        public DataType DataType { get; set; }
        public string Description { get; set; }

        public byte[] GetPublicData() => m_publicData;
        public void SetPublicData(byte[] data) => m_publicData = data;
        public byte[] GetPrivateData() => m_privateData;
        public void SetPrivateData(byte[] data) => m_privateData = data;
    }

    /// <summary>
    /// The actions of a session; Add stores one and gives its id.
    /// </summary>
    public class Actions : IEnumerable<Action>
    {
        private readonly List<Action> m_actions = new List<Action>();
        private readonly Patient m_patient;

        internal Actions(Patient patient) => m_patient = patient;

        public int Add(Action action)
        {
            action.Id = ++m_patient.LastActionId;
            action.CreateDate = DateTime.Now;
            // Noah stamps an action with the module that stored it.
            action.ModuleId = ModuleAPI.ConnectedModuleId;
            m_actions.Add(action);
            return action.Id;
        }

        public IEnumerator<Action> GetEnumerator() => m_actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Session
    {
        internal Session(Patient patient) => Actions = new Actions(patient);

        public DateTime CreateDate { get; } = DateTime.Now;
        public Actions Actions { get; }
    }

    public class Patient
    {
        public Patient() => CurrentSession = new Session(this);

        internal int LastActionId;

        public Guid Guid { get; set; } = Guid.NewGuid();
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        /// <summary>0 unknown, 1 male, 2 female</summary>
        public int Gender { get; set; }
        /// <summary>Today's session, where new actions go</summary>
        public Session CurrentSession { get; }
        public IList<Session> Sessions { get; } = new List<Session>();
    }

    /// <summary>
    /// A module's connection to Noah.
    /// </summary>
    public class ModuleAPI : IDisposable
    {
        /// <summary>The installed Noah: none here, unless a test gives one.</summary>
        public static NoahProperties Installation { get; set; }

        /// <summary>Null where Noah is not installed.</summary>
        public static NoahProperties GetNoahProperties() => Installation;

        /// <summary>
        /// Registers (or, with a null name, unregisters) a module with Noah; false without Noah.
        /// </summary>
        public static bool RegisterModule(short manufacturerId, short moduleId, string moduleName)
        {
            if (Installation == null)
                return false;
            if (moduleName == null)
                return Installation.RegisteredModules.Remove((manufacturerId, moduleId));
            Installation.RegisteredModules[(manufacturerId, moduleId)] = moduleName;
            return true;
        }

        /// <summary>
        /// Connects as the registered module; false when Noah is not running or the module is not
        /// registered.
        /// </summary>
        public bool Connect(short manufacturerId, short moduleId)
        {
            IsConnected = Installation?.RegisteredModules.ContainsKey((manufacturerId, moduleId)) == true;
            if (IsConnected)
                ConnectedModuleId = moduleId;
            return IsConnected;
        }

        /// <summary>The module connected last, which stores the actions</summary>
        internal static short ConnectedModuleId { get; private set; }

        public bool IsConnected { get; private set; }

        public Patient CurrentPatient => IsConnected ? Installation?.CurrentPatient : null;

        public Session CurrentSession => CurrentPatient?.CurrentSession;

        public string UserName => IsConnected ? Installation?.UserName : null;

        public Guid? UserGuid => IsConnected ? Installation?.UserGuid : null;

        /// <summary>A module's own settings for the logged-in user</summary>
        public byte[] UserData { get; set; }

        /// <summary>The IMC link Noah opened to this module: none without Noah.</summary>
        public object ImcClient => IsConnected ? Installation?.ImcClient : null;

        public void Dispose() => IsConnected = false;
    }
}
