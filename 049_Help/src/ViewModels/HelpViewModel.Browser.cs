using System.Windows;
using System.Windows.Navigation;

using mshtml;

namespace Help.ViewModels
{
    public partial class HelpViewModel
    {
        /// <summary>
        /// Hooks the loaded page's mouse-move and context-menu events, then shows the page name in
        /// the title and updates Back and Forward.
        /// </summary>
        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (Browser.Document is HTMLDocumentEvents2_Event events)
            {
                events.onmousemove += BrowserEvents_onmousemove;
                events.oncontextmenu += OpenContextMenu;
            }

            Title = string.Format(Application.Current.Resources["HelpWindow.Title"] as string,
                (Browser.Document as IHTMLDocument2)?.nameProp);
            UpdateNavigationButtons();
        }
    }
}
