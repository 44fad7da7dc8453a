using System;
using System.Collections.Generic;
using System.Text;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Himsa.Noah.Modules;
using Noah.Common;
using Noah.Enums;
using Newtonsoft.Json.Linq;
using NoahData;
using SuiteModuleId = Common.Interfaces.Enums.ModuleId;

namespace Noah
{
    /// <summary>
    /// The link to the Noah practice program that the host loads by name (Noah.NoahHelper) and gives
    /// the module's Noah identity: connects this module, maps modules to Noah data types, registers
    /// the module and reads the Noah user.
    /// </summary>
    public class NoahHelper : INoahHelper
    {
        private object m_imcServer;

        /// <summary>
        /// Version of the installed Noah; 0.0 when there is none.
        /// </summary>
        public static Version NoahVersion => ModuleAPI.GetNoahProperties()?.Version ?? new Version();

        public short VendorId { get; set; }
        public short ModuleId { get; set; }
        public string ModuleName { get; set; }
        public short DeviceType { get; set; }

        public Version Version => NoahVersion;

        public bool IsNoahInstalled => ModuleAPI.GetNoahProperties() != null;

        /// <summary>
        /// True when Noah opened an IMC link to this module.
        /// </summary>
        public bool IsLauchedWithImc => Connect() == ConnectionResult.Success && ModuleApi.ImcClient != null;

        public IDictionary<SuiteModuleId, short> PreferredDataFormats { get; set; } = new Dictionary<SuiteModuleId, short>();

        internal ModuleAPI ModuleApi { get; private set; }

        public ConnectionResult Connect()
        {
            if (ModuleApi?.IsConnected == true)
            {
                return ConnectionResult.Success;
            }

            if (!IsNoahInstalled)
            {
                return ConnectionResult.Failed;
            }

            var moduleApi = new ModuleAPI();
            if (!moduleApi.Connect(VendorId, ModuleId))
            {
                // Noah runs but does not know this module.
                moduleApi.Dispose();
                return ConnectionResult.NotRegistered;
            }

            ModuleApi = moduleApi;
            return ConnectionResult.Success;
        }

        public void Disconnect()
        {
            ModuleApi?.Dispose();
            ModuleApi = null;
        }

        public IDatabase CreateDatabase() => new NoahDatabase(this);

        /// <summary>
        /// Serves Noah's IMC link through the IMC server that the program registered; false when
        /// Noah opened no IMC link or no server can be made.
        /// </summary>
        public bool CreateImcServerWrapper(IModuleController moduleController)
        {
            if (!IsLauchedWithImc)
            {
                return false;
            }

            m_imcServer = SuiteProps.Resolve<IImcCreator>()?.CreateImcServerWrapper(ModuleApi.ImcClient, moduleController);
            return m_imcServer != null;
        }

        /// <summary>
        /// Sided data types take the right code for the right ear and the left code otherwise; modules
        /// without a Noah data type of their own are stored as other measurements.
        /// </summary>
        public short ModuleIdToNoahCode(SuiteModuleId moduleId, Earside earside, short format)
        {
            bool right = earside == Earside.Right;
            switch (moduleId)
            {
                case SuiteModuleId.Aud:
                    return (short)NoahDataTypeCode.Audiogram;
                case SuiteModuleId.Rem:
                case SuiteModuleId.Lsm:
                    return (short)(right ? NoahDataTypeCode.RealEarRight : NoahDataTypeCode.RealEarLeft);
                case SuiteModuleId.Hit:
                    return (short)(right ? NoahDataTypeCode.HitRight : NoahDataTypeCode.HitLeft);
                case SuiteModuleId.Impedance:
                    return (short)(right ? NoahDataTypeCode.ImpRight : NoahDataTypeCode.ImpLeft);
                case SuiteModuleId.Vo:
                    return (short)(right ? NoahDataTypeCode.VoRight : NoahDataTypeCode.VoLeft);
                case SuiteModuleId.Tinnitus:
                    return (short)NoahDataTypeCode.Tinnitus;
                default:
                    return (short)(right ? NoahDataTypeCode.OtherMeasurementRight : NoahDataTypeCode.OtherMeasurementLeft);
            }
        }

        /// <summary>
        /// The module and ear side of an action's data type code, the reverse of ModuleIdToNoahCode;
        /// false for codes that hold no session (journals, unknown codes).
        /// </summary>
        internal static bool NoahCodeToModuleId(Himsa.Noah.Modules.Action action, out SuiteModuleId moduleId, out Earside earside)
        {
            earside = Earside.Left;
            switch ((NoahDataTypeCode)action.DataType.Code)
            {
                case NoahDataTypeCode.Audiogram:
                    moduleId = SuiteModuleId.Aud;
                    earside = Earside.Both;
                    return true;
                case NoahDataTypeCode.RealEarRight:
                    earside = Earside.Right;
                    goto case NoahDataTypeCode.RealEarLeft;
                case NoahDataTypeCode.RealEarLeft:
                    moduleId = SuiteModuleId.Rem;
                    return true;
                case NoahDataTypeCode.HitRight:
                    earside = Earside.Right;
                    goto case NoahDataTypeCode.HitLeft;
                case NoahDataTypeCode.HitLeft:
                    moduleId = SuiteModuleId.Hit;
                    return true;
                case NoahDataTypeCode.ImpRight:
                    earside = Earside.Right;
                    goto case NoahDataTypeCode.ImpLeft;
                case NoahDataTypeCode.ImpLeft:
                    moduleId = SuiteModuleId.Impedance;
                    return true;
                case NoahDataTypeCode.VoRight:
                    earside = Earside.Right;
                    goto case NoahDataTypeCode.VoLeft;
                case NoahDataTypeCode.VoLeft:
                    moduleId = SuiteModuleId.Vo;
                    return true;
                case NoahDataTypeCode.Tinnitus:
                    moduleId = SuiteModuleId.Tinnitus;
                    earside = Earside.Both;
                    return true;
                case NoahDataTypeCode.OtherMeasurementLeft:
                case NoahDataTypeCode.OtherMeasurementRight:
                    // Several modules share these codes: the session in the private data names its own.
                    return ReadStoredSession(action, out moduleId, out earside);
                default:
                    moduleId = SuiteModuleId.None;
                    return false;
            }
        }

        private static bool ReadStoredSession(Himsa.Noah.Modules.Action action, out SuiteModuleId moduleId, out Earside earside)
        {
            moduleId = SuiteModuleId.None;
            earside = Earside.None;
            var noahData = new NoahSession.NoahData();
            if (action.GetPrivateData() is byte[] data && data.Length > 0 && noahData.Load(data) && noahData.SessionData != null)
            {
                var session = JObject.Parse(Encoding.UTF8.GetString(noahData.SessionData));
                moduleId = session["ModuleId"]?.ToObject<SuiteModuleId>() ?? SuiteModuleId.None;
                earside = session["Earside"]?.ToObject<Earside>() ?? Earside.None;
            }

            return moduleId != SuiteModuleId.None;
        }

        public bool RegisterModule(short manufactureId, short moduleId, string moduleName, string iconModulePath, string version, SuiteModuleId[] supportedModules = null, bool interactive = false)
        {
            bool result = ModuleAPI.RegisterModule(manufactureId, moduleId, moduleName);
            if (!result && interactive)
            {
                SuiteProps.ErrorMessageBox("Noah: " + moduleName);
            }

            return result;
        }

        public void UnRegisterModule(short manufactureId, short moduleId) => ModuleAPI.RegisterModule(manufactureId, moduleId, null);

        public string GetUserName() => ModuleApi?.UserName;

        public Guid? GetUserGUID() => ModuleApi?.UserGuid;

        public byte[] GetUserData() => ModuleApi?.UserData;

        public void SetUserData(byte[] data)
        {
            if (ModuleApi != null)
            {
                ModuleApi.UserData = data;
            }
        }

        /// <summary>
        /// The time of the measurement an action holds.
        /// </summary>
        public static DateTime GetActionTime(Himsa.Noah.Modules.Action action) => action?.CreateDate ?? default;

        /// <summary>
        /// Only actions that this module wrote can be changed; other modules' actions are read only.
        /// </summary>
        public bool IsActionReadOnly(Himsa.Noah.Modules.Action action)
            => action != null && !(IsVendorEqual(action.ModuleId) && IsModuleCompatible(action.ModuleId));

        /// <summary>
        /// A data type without a format gets the Noah format every Noah reads.
        /// </summary>
        public DataType FixDataType(DataType dataType)
        {
            if (dataType.Format == 0)
            {
                dataType.Format = SuiteModuleId.None.ToNoahFormat(true);
            }

            return dataType;
        }

        /// <summary>
        /// True when the module is registered with Noah under this module's vendor.
        /// </summary>
        public bool IsVendorEqual(int moduleId)
            => ModuleAPI.GetNoahProperties()?.RegisteredModules.ContainsKey((VendorId, (short)moduleId)) == true;

        /// <summary>
        /// True when the module writes the private data this module reads: the module itself.
        /// </summary>
        public bool IsModuleCompatible(int moduleId) => moduleId == ModuleId;

        public void Dispose() => Disconnect();
    }
}
