using System;
using System.Linq;
using System.Reflection;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// The program's side of Noah: the Noah helper (the Noah assembly beside the program, loaded
    /// by name) made for the configured vendor and module, and the registration of the program as
    /// a Noah module.
    /// </summary>
    public static class NoahControl
    {
        private const string AssemblyName = "Noah";
        private const string ClassName = "Noah.NoahHelper";

        private static INoahHelper s_noahHelper;
        private static bool s_loaded;

        public static IConfiguration Configuration { get; set; }

        /// <summary>The Noah helper; null when the Noah assembly is missing or Noah is not installed.</summary>
        public static INoahHelper NoahHelper
        {
            get
            {
                if (s_loaded)
                    return s_noahHelper;
                s_loaded = true;
                try
                {
                    var helper = Activator.CreateInstance(Assembly.Load(AssemblyName).GetType(ClassName, true)) as INoahHelper;
                    if (helper != null && helper.IsNoahInstalled)
                    {
                        if (Configuration != null)
                        {
                            helper.VendorId = Configuration.NoahVendorId;
                            helper.ModuleId = Configuration.NoahModuleId;
                            helper.ModuleName = Configuration.NoahModuleName;
                        }
                        s_noahHelper = helper;
                    }
                    else
                        helper?.Dispose();
                }
                catch (Exception e)
                {
                    ErrorLogger.Log(AssemblyName, e);
                }
                return s_noahHelper;
            }
        }

        public static bool IsNoahAvailable => NoahHelper != null;

        /// <summary>True when Noah started the program over IMC.</summary>
        public static bool IsUsingImc => (Configuration?.IsLaunchedByNoah ?? false) && (NoahHelper?.IsLauchedWithImc ?? false);

        /// <summary>
        /// Registers the IMC creator of Common.Imc.dll beside the program, loaded by name.
        /// </summary>
        public static IImcCreator RegisterImcCreator()
        {
            return SuiteProps.Register<IImcCreator>(Activator.CreateInstance(Assembly.Load("Common.Imc").GetType("Common.Imc.ImcCreator", true)));
        }

        /// <summary>
        /// Serves Noah's IMC link with the IMC server of Common.Imc.dll; false when none starts.
        /// </summary>
        public static bool StartImc(IModuleController moduleController)
        {
            RegisterImcCreator();
            return NoahHelper.CreateImcServerWrapper(moduleController);
        }

        /// <summary>
        /// Registers the program as a Noah module for the modules it offers, or removes the
        /// registration; a developer registration is made interactively. False without Noah.
        /// </summary>
        public static bool Register(bool register, bool isDev = false)
        {
            var helper = NoahHelper;
            if (helper == null || Configuration == null)
                return false;
            try
            {
                if (!register)
                {
                    helper.UnRegisterModule(Configuration.NoahVendorId, Configuration.NoahModuleId);
                    return true;
                }
                var modules = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Where(m => m != ModuleId.None && !Configuration.ExcludedModules.Contains(m)).ToArray();
                return helper.RegisterModule(Configuration.NoahVendorId, Configuration.NoahModuleId, Configuration.NoahModuleName,
                    Configuration.NoahIconModulePath, Configuration.VersionText, modules, isDev);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(AssemblyName, e);
                return false;
            }
        }
    }
}
