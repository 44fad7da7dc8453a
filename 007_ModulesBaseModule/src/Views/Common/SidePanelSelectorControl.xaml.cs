/*
 * Side panel selector control plus a list view that generates its own item containers, whose items
 * skip ListViewItem's mouse-enter handling and release the list's mouse capture after a left
 * click.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.BaseModule.Views.Common
{
	public partial class SidePanelSelectorControl
	{
		public SidePanelSelectorControl()
		{
			InitializeComponent();
		}
	}

	internal class SidePanelSelectorListView : ListView
	{
		protected override System.Windows.DependencyObject GetContainerForItemOverride()
		{
			return new SidePanelListViewItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is SidePanelListViewItem;
		}
	}

	internal class SidePanelListViewItem : ListViewItem
	{
		/// <summary>
		/// Empty override with no base call, so hovering an item triggers none of ListViewItem's
		/// mouse-enter behaviour.
		/// </summary>
		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) { }

		protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			Selector parent = ItemsControl.ItemsControlFromItemContainer(this) as Selector;
			parent?.ReleaseMouseCapture();
		}
	}
}
