using System;
using System.IO;
using Common.Print.ViewModels.Standard;
using Common.Print.ViewModels.Structure;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.Data
{
    /// <summary>
    /// Writes and reads print templates as JSON; each element carries its type name, so a template
    /// loads back with the same kinds of elements.
    /// </summary>
    public static class PrintSerializer
    {
        private static JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            Formatting = Formatting.Indented
        };

        /// <summary>Writes the template to its own file</summary>
        public static bool Save(PrintTemplateVM template)
        {
            return Save(template, template.GetFullPath());
        }

        /// <summary>Writes the template under a new name into <paramref name="directoryPath"/></summary>
        public static bool SaveUi(string name, PrintTemplateVM template, string directoryPath)
        {
            template.Name = name;
            return Save(template, Path.Combine(directoryPath, template.GetFileName(name)));
        }

        public static PrintTemplateVM Load(string filePath)
        {
            try
            {
                var template = JsonConvert.DeserializeObject<PrintTemplateVM>(File.ReadAllText(filePath), Settings);
                template.FullPath = filePath;
                template.OriginalName = template.Name;
                template.HasUnsavedData = false;
                return template;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Printing", e, filePath);
                return null;
            }
        }

        private static bool Save(PrintTemplateVM template, string filePath)
        {
            try
            {
                FileHelper.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, JsonConvert.SerializeObject(template, Settings));
                template.FullPath = filePath;
                template.OriginalName = template.Name;
                // The header texts were written back while the template was serialized.
                PrintHeaderSettings.Save();
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Printing", e, filePath);
                return false;
            }
        }
    }
}
