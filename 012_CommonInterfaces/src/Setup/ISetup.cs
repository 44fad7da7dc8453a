using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Setup
{
    /// <summary>
    /// A setup page of a module or test: its tabs, the selected one and the help topic to open.
    /// </summary>
    public interface ISetup : INotifyPropertyChanged
    {
        /// <summary>
        /// Whether the page is offered at all.
        /// </summary>
        bool IsShown { get; set; }

        /// <summary>
        /// The help topic of the page and its selected tab.
        /// </summary>
        string HelpFile { get; }

        IList<ISetupTab> SetupTabs { get; }

        ISetupTab SelectedSetupTab { get; set; }
    }
}
