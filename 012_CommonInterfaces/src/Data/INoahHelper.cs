/*
 * Declares a disposable helper that connects to and disconnects from Noah, creates an IDatabase,
 * registers or unregisters a module, and reads the current user's name and GUID and reads or
 * writes their byte data. Vendor, module id, module name, device type and PreferredDataFormats can
 * be set. Version and the installed and IMC-launch flags are read-only.
 */
using System;
using System.Collections.Generic;

using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.Interfaces.Data
{
    public interface INoahHelper : IDisposable
    {
        short VendorId { get; set; }
        short ModuleId { get; set; }
        string ModuleName { get; set; }
        short DeviceType { get; set; }

        ConnectionResult Connect();
        void Disconnect();
        IDatabase CreateDatabase();

        Version Version { get; }
        bool IsNoahInstalled { get; }
        bool IsLauchedWithImc { get; }

        bool CreateImcServerWrapper(IModuleController moduleController);
        short ModuleIdToNoahCode(Interfaces.Enums.ModuleId moduleId, Earside earside, short format);
        /// <summary>
        /// supportedModules defaults to null and interactive to false, so a caller may pass only
        /// the first five arguments.
        /// </summary>
        bool RegisterModule(short manufactureId, short moduleId, string moduleName, string iconModulePath, string version, Interfaces.Enums.ModuleId[] supportedModules = null, bool interactive = false);
        void UnRegisterModule(short manufactureId, short moduleId);

        string GetUserName();
        Guid? GetUserGUID();
        byte[] GetUserData();
        void SetUserData(byte[] data);

        IDictionary<Interfaces.Enums.ModuleId, short> PreferredDataFormats { get; set; }
    }
}
