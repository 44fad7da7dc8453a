/*
 * Keeps an overlay controller's IsActive flag in step with this view's visibility. Both
 * constructors hook IsVisibleChanged before loading the XAML, and the second sets DataContext
 * first.
 */
using System;
using Modules.BaseModule.ViewModels.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Modules.BaseModule.Views.Aud
{
	/// <summary>
	/// Interaction logic for AudSessionOverlayView.xaml
	/// </summary>
	public partial class AudSessionOverlayView : UserControl
	{


		public AudSessionOverlayView()
		{
			IsVisibleChanged += (s, e)=>OnIsVisibleChanged(s, e);
			InitializeComponent();
		}

		public AudSessionOverlayView(object context)
		{
			IsVisibleChanged += (s, e) => OnIsVisibleChanged(s, e);
			DataContext = context;
			InitializeComponent();
		}

		private void OnIsVisibleChanged(object a, DependencyPropertyChangedEventArgs args)
		{
			object c = DataContext;
			var ovrController = c as BaseSessionOverlayController;
			if (ovrController != null)
			{
				// Queued on the current thread's dispatcher, so IsVisible is read when the call
				// runs rather than when the event fired.
				Dispatcher.CurrentDispatcher.BeginInvoke(
					new Func<bool>(() => ovrController.IsActive = IsVisible));
			}
		}
	}
}
