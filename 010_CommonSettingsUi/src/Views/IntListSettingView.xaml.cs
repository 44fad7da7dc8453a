/*
 * Edits a setting's integer list as free text. On load the list is shown comma-separated, and on
 * losing focus the text is parsed back into the same list and shown again in that form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Config.Attributes;
using Common.SettingsUi.ViewModels;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Interaction logic for IntListSettingView.xaml
    /// </summary>
    public partial class IntListSettingView : Grid
    {
        public IntListSettingView()
        {
            InitializeComponent();
        }

        public IntListSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        /// <summary>
        /// Null when the context is not a BaseSettingViewModel or its value is not an
        /// IList&lt;int&gt;; the text is then left empty and nothing changes.
        /// </summary>
        private IList<int> Values => (DataContext as BaseSettingViewModel)?.Value as IList<int>;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Numbers.Text = Values == null ? string.Empty : string.Join(", ", Values);
        }

        /// <summary>
        /// Refills the list with the numbers typed, leaving out those outside the range the view
        /// attribute gives (its first two numbers).
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            IList<int> values = Values;
            if (values == null)
                return;

            // Null without a ViewAttribute; with fewer than two parameters, no range check
            // applies.
            List<int> range = ((BaseSettingViewModel)DataContext).GetAttribute<ViewAttribute>()?.Parameters
                .Select(p => Convert.ToInt32(p, CultureInfo.InvariantCulture)).ToList();
            List<int> numbers = new List<int>();
            foreach (string text in Numbers.Text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int number)
                    && (range == null || range.Count < 2 || (number >= range[0] && number <= range[1])))
                    numbers.Add(number);
            }

            // The list is changed in place, so the view model keeps the same object. Example:
            // range 1 to 10 and text "3; 12, x 5" leave [3, 5], shown again as "3, 5".
            values.Clear();
            foreach (int number in numbers)
                values.Add(number);
            OnLoaded(sender, e);
        }
    }
}
