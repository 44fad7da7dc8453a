using System;
using System.IO;
using System.Reflection;
using Common.SuiteTools;

namespace ConfigurationNS
{
    /// <summary>
    /// A configuration that an OEM module may supply. The module is a DLL beside the program; its
    /// class (e.g. "OemStudioModule.OemModule") is a Configuration made with the program key. With
    /// no such DLL the program's own configuration is used.
    /// </summary>
    public class OemConfiguration : Configuration
    {
        public OemConfiguration(string programKey, Assembly assembly = null)
            : base(programKey, assembly)
        {
        }

        /// <summary>The colour theme the OEM brings; none for the program's own colours.</summary>
        public string DefaultTheme { get; protected set; }

        /// <summary>
        /// The configuration of <paramref name="className"/> in <paramref name="moduleName"/>
        /// (a file name beside the program or a full path). A module that is present but fails to
        /// load gives null; with no module file the program's own configuration is made, its
        /// version and names taken from <paramref name="assembly"/> (the program when null).
        /// </summary>
        public static Configuration CreateConfiguration(string moduleName, string className, string programKey, Assembly assembly)
        {
            var program = assembly ?? Assembly.GetEntryAssembly() ?? typeof(OemConfiguration).Assembly;
            var path = Path.IsPathRooted(moduleName) ? moduleName : Path.Combine(Path.GetDirectoryName(program.Location), moduleName);
            if (!File.Exists(path))
                return new OemConfiguration(programKey, program);

            try
            {
                var type = Assembly.LoadFrom(path).GetType(className, true);
                return (Configuration)Activator.CreateInstance(type, programKey, program);
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OemConfiguration", e);
                return null;
            }
        }
    }
}
