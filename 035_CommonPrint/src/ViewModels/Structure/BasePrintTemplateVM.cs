using System;
using System.IO;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Structure
{
    /// <summary>
    /// Name and file of a print template. Templates are kept as "&lt;name&gt;.ptpl" in the
    /// "PrintTemplates" folder of the data path.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BasePrintTemplateVM : PropertyChangeHelper, IDisposable
    {
        private string m_name;
        private bool m_hasUnsavedData;

        [JsonProperty]
        public string Name
        {
            get => m_name;
            set
            {
                if (SetProperty(value, ref m_name))
                {
                    HasUnsavedData = true;
                }
            }
        }

        /// <summary>The name the template was loaded or last saved under</summary>
        public string OriginalName { get; set; }

        /// <summary>The file the template was loaded from; null for a new one</summary>
        public string FullPath { get; set; }

        public string DirectoryPath => Path.Combine(SuiteProps.Configuration.DataPath, "PrintTemplates");

        public string TemplateFileExtension => ".ptpl";

        public virtual bool HasUnsavedData
        {
            get => m_hasUnsavedData;
            set => SetProperty(value, ref m_hasUnsavedData);
        }

        public virtual void Dispose()
        {
        }
    }
}
