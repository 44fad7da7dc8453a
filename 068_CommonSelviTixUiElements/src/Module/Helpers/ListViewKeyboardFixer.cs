using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.SelviTixUiElements.Module.Helpers
{
    /// <summary>
    /// Makes the arrow keys of every list (ListBox, ListView) go on from the selected item: when
    /// the list itself gets the keyboard focus, the focus is handed to the selected item's container.
    /// </summary>
    public static class ListViewKeyboardFixer
    {
        private static bool s_isFixed;

        public static void Fix()
        {
            if (s_isFixed)
                return;
            s_isFixed = true;
            EventManager.RegisterClassHandler(typeof(ListBox), UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus));
        }

        private static void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is ListBox list && ReferenceEquals(e.NewFocus, list) && list.SelectedItem != null)
                (list.ItemContainerGenerator.ContainerFromItem(list.SelectedItem) as UIElement)?.Focus();
        }
    }
}
