/*
 * A WPF tree node that holds a help topic's ID and two source keys, styled by the application's
 * "HelpTreeViewItem" resource.
 */
using System.Windows;
using System.Windows.Controls;

namespace Help.Data
{
    public class HelpTreeViewItem :TreeViewItem
    {
        public string ID = string.Empty;

        public string TypeIDSource = string.Empty;

        public string ShortTypeIDSource = string.Empty;

        public HelpTreeViewItem()
        {
            Style = (Application.Current.Resources["HelpTreeViewItem"]) as Style;
        }
    }
}
