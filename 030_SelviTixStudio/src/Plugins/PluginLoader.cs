using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;

namespace SelviTix.Studio.Plugins
{
    /// <summary>
    /// Finds the test modules beside the program: every module assembly ("*Module*.dll") whose
    /// public <see cref="IModuleCreator"/> classes create the modules for the program.
    /// </summary>
    public static class PluginLoader
    {
        public const string ModulePattern = "*Module*.dll";

        /// <summary>The module creators of the module assemblies in <paramref name="directory"/>, in file name order.</summary>
        public static IList<IModuleCreator> FindModuleCreators(string directory)
        {
            var creators = new List<IModuleCreator>();
            if (!Directory.Exists(directory))
                return creators;

            foreach (var file in Directory.GetFiles(directory, ModulePattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                IEnumerable<Type> types;
                try
                {
                    types = GetTypes(Assembly.LoadFrom(file));
                }
                catch (Exception e)
                {
                    // A file that is no .NET assembly is left out.
                    ErrorLogger.Log("PluginLoader", e, file);
                    continue;
                }
                foreach (var type in types)
                {
                    try
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(IModuleCreator).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                            creators.Add((IModuleCreator)Activator.CreateInstance(type));
                    }
                    catch (Exception e)
                    {
                        // A type that fails to load or create is left out, the others of its file stay.
                        ErrorLogger.Log("PluginLoader", e, file);
                    }
                }
            }
            return creators;
        }

        /// <summary>The modules that the creators in <paramref name="directory"/> make for <paramref name="moduleController"/>.</summary>
        public static IList<IModule> LoadModules(IModuleController moduleController, string directory)
        {
            var modules = new List<IModule>();
            foreach (var creator in FindModuleCreators(directory))
            {
                try
                {
                    var module = creator.CreateModule(moduleController);
                    if (module != null)
                        modules.Add(module);
                }
                catch (Exception e)
                {
                    ErrorLogger.Log("PluginLoader", e, creator.GetType().FullName);
                }
            }
            return modules;
        }

        /// <summary>The types of the assembly that load (those needing a missing assembly are skipped).</summary>
        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null && t.IsPublic);
            }
        }
    }
}
