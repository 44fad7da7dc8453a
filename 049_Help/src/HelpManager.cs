/*
 * Finds the application's compiled help file and serves pages from it through one shared instance.
 * Construction looks for a .chm named after the entry assembly, first in a subfolder named for the
 * current culture and then beside the executable. The path it finds goes into static state that
 * GetPage and ShowHelp read. Initialize creates an instance only when none exists, and ShowHelp
 * calls it on demand. GetPage resolves loose .html files in the help folder, whereas ShowHelp
 * opens a topic inside the .chm through the Windows Forms help viewer.
 */
using System.IO;
using System.Windows;
using System.Reflection;
using System.Windows.Forms;

using Common.SuiteTools;

using Seldavex.MvvmTools.Helpers.Implementations;
using Help.ViewModels;
using System.Windows.Input;

namespace Help
{
    public class HelpManager
    {
        static HelpManager m_helpModuleInstance = null;
        static string m_path;
        /// <summary>
        /// Owner passed to the help viewer when TopmostWindow is false.
        /// </summary>
        private static Control m_dummyHostControl = null;

        public HelpManager()
        {
            // Because the constructor assigns this, calling new HelpManager() directly also
            // replaces Current.
            m_helpModuleInstance = this;
            string cultureHelpFile;

            string executingAssemblyDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            // Determine whether the executing board has a valid help file.

            string helpFileName = (Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location));

            // Example: for app.exe in C:\App under culture en-US, this checks
            // C:\App\en-US\app.chm, then C:\App\app.chm; if neither exists, m_path keeps its
            // previous value.
            if (File.Exists(cultureHelpFile = System.IO.Path.Combine(executingAssemblyDirectory,
                         System.Globalization.CultureInfo.CurrentCulture.Name, helpFileName + ".chm")))
                m_path = cultureHelpFile;

            else if (File.Exists(cultureHelpFile = System.IO.Path.Combine(executingAssemblyDirectory, helpFileName + ".chm")))
                m_path = cultureHelpFile;

            if (cultureHelpFile != null)
            {
                m_dummyHostControl = new Control();
            }
        }

        public static HelpManager Current
        {
            get { return m_helpModuleInstance; }
        }

        public string GetPage(string name)
        {
            // Returns null when no help file was found, so callers fall back to their own default
            // page.
            if (string.IsNullOrEmpty(name) || m_path == null)
            {
                return null;
            }

            string cultureHelpFile = null;
            string helpFolder = Path.GetDirectoryName(m_path);

            // Pages are looked up in the help file's folder, the culture folder first.
            if (File.Exists(cultureHelpFile = Path.Combine(helpFolder, System.Globalization.CultureInfo.CurrentCulture.Name, name + ".html")))
                return cultureHelpFile;

            // Example: the name "about" with the help file in C:\App tries
            // C:\App\en-US\about.html, then C:\App\about.html.
            if (File.Exists(cultureHelpFile = Path.Combine(helpFolder, name + ".html")))
                return cultureHelpFile;

            return null;
        }

        public static bool IsInitialized
        {
            get { return m_helpModuleInstance != null; }
        }

        public static void Initialize()
        {
            if (m_helpModuleInstance != null)
            {
                return;
            }

            m_helpModuleInstance = new HelpManager();
        }

        /// <summary>
        /// When true, ShowHelp passes no parent control to the help viewer.
        /// </summary>
        public static bool TopmostWindow { get; set; } = true;

        /// <summary>
        /// Address the view model loads when no help page can be resolved.
        /// </summary>
        public static string PageNotFound = "about:blank";

        public static bool ShowHelp(string targetPage)
        {
            // Holding Ctrl+Shift+F1 also shows the requested topic name in a message box before
            // the help opens.
            if (KeyboardHelper.IsCtrlShiftDown && KeyboardHelper.IsKeyDown(Key.F1))
            {
                SuiteProps.InfoMessageBox(targetPage);
            }

            if (m_helpModuleInstance == null)
            {
                Initialize();
            }

            if (m_path != null)
            {
                // Opens the topic "<targetPage>.html" inside the .chm; the method returns false
                // only when no help file was found.
                System.Windows.Forms.Help.ShowHelp(TopmostWindow ? null : m_dummyHostControl, m_path, HelpNavigator.Topic, targetPage + ".html");
                return true;
            }

            return false;
        }
    }
}
