using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup
{
    /// <summary>
    /// The contract for the class that provides a Setup Tab for the Main Setup Window
    /// </summary>
    public interface ISetupTab : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// A single element that represents this tab.
        /// </summary>
        System.Windows.UIElement Icon { get; }

        /// <summary>
        /// A complete view of the tab.
        /// </summary>
        System.Windows.UIElement View { get; }

        /// <summary>
        /// The name of the tab.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// An address to a HTML topic used to open the help file on this tab.
        /// </summary>
        string HelpTopic { get; }

        /// <summary>
        /// The test that created this tab (HARDWARE if not created by a test).
        /// </summary>
        TestId TestId { get; set; }

        /// <summary>
        /// A method that allows an interrogation of the tab to see if it represents
        /// a setting in the settings hierarchy and cn therefore change any
        /// settings that it manages.
        /// </summary>
        /// <returns></returns>
        bool Contains(ISettings settings);

        /// <summary>
        /// The currently selected access level restricting access in the SU editor
        /// for this page
        /// </summary>
        AccessLevel AccessLevel { get; set; }

        /// <summary>
        /// The available access levels to the SU editor for the current page
        /// </summary>
        IList<AccessLevel> AccessLevels { get; }

        /// <summary>
        /// Override this to control the visibility of the access level editor for this page
        /// </summary>
        bool ShowAccessLevel { get; }
    }
}
