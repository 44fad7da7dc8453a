/*
 * Create stands in for the program's start of a module. It points the four folder keys of a fake
 * configuration at the test folder and registers that configuration and mocked services
 * process-wide. It also builds a mocked controller that hands out the hardware, the settings
 * manager, a SQLite store and the shared session list. Close unregisters the same four services,
 * clears the configuration and the open sessions, and deletes the folder; it must follow each
 * Create because these registrations are process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Config;
using Common.Data.Common;
using Common.Data.SQLite;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels.Common;
using Moq;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Tests.Shared
{
    /// <summary>
    /// What the program's start gives a module plug-in it opens: its configuration (folders in the
    /// test's folder), settings manager, SQLite store, the open sessions and the services it registers.
    /// </summary>
    internal static class ModuleStart
    {
        /// <summary>The module the plug-in's creator makes for the program's controller, on the device; not yet activated.</summary>
        public static IModule Create(ModuleId moduleId, IHardware hardware, string dir, Func<IModuleController, IModule> create, Dictionary<string, object> values = null)
        {
            Directory.CreateDirectory(dir);
            // The caller's table is filled in place, and its own folder keys are overwritten.
            values ??= new Dictionary<string, object>();
            foreach (var key in new[] { "CommonSettingsPath", "DataPath", "DefaultSettingsPath", "CompanyDataPath" }) values[key] = dir;
            var configuration = SeldavexServiceProvider.Register<IConfiguration>(Fake<IConfiguration>.Create(values));
            SuiteProps.Configuration = configuration;
            var settings = new SettingsManager(configuration);
            // This entry is added after the proxy was made, but the proxy reads this same table,
            // so the configuration's SettingsManager property returns this manager.
            values["SettingsManager"] = settings;
            var controller = new Mock<IModuleController>();
            // Only the module's own id yields the device; other ids get Moq's default, null.
            controller.Setup(c => c.GetHardware(moduleId)).Returns(hardware);
            controller.Setup(c => c.SettingsManager).Returns(settings);
            controller.Setup(c => c.Configuration).Returns(configuration);
            controller.Setup(c => c.Sessions).Returns(DatabaseManager.Sessions);
            // One store is made here and returned on every call, in a file named after the module
            // id.
            controller.Setup(c => c.Database).Returns(new SQLiteDatabase(Path.Combine(dir, moduleId + ".db")));
            controller.Setup(c => c.EarsideController).Returns(new EarsideController());
            SeldavexServiceProvider.Register<IAccessManager>(new Mock<IAccessManager>().Object);
            var keyboard = SeldavexServiceProvider.Register<IKeyboardOverrider>(new Mock<IKeyboardOverrider>().Object);
            controller.Setup(c => c.KeyboardOverrider).Returns(keyboard);
            SeldavexServiceProvider.Register<IModuleController>(controller.Object);
            var module = create(controller.Object);
            // This is set only after the creator returns, so during create the controller's
            // SelectedModule is still null.
            controller.Setup(c => c.SelectedModule).Returns(module);
            return module;
        }

        /// <summary>Undoes what <see cref="Create"/> set up, and removes the test's folder.</summary>
        public static void Close(string dir)
        {
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            SeldavexServiceProvider.UnRegister<IAccessManager>();
            SeldavexServiceProvider.UnRegister<IKeyboardOverrider>();
            SeldavexServiceProvider.UnRegister<IModuleController>();
            SuiteProps.Configuration = null;
            DatabaseManager.Sessions.Clear();
            // If deleting throws an IOException, the folder is left behind rather than failing the
            // test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
