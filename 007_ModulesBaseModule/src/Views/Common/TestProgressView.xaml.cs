/*
 * Progress view code-behind that exposes five styling settings as dependency properties, so XAML
 * can set, style or bind them, and clears an info TextBlock's text when it is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common.SuiteTools;

namespace Modules.BaseModule.Views.Common
{
	public partial class TestProgressView
	{
		public TestProgressView()
		{
			InitializeComponent();
		}

		internal void OnInfoTextMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Senders that aren't TextBlocks are ignored; otherwise the click wipes the shown
			// text.
			if (sender is TextBlock textBlock)
				textBlock.Text = null;
		}

		/// <summary>
		/// These CLR wrappers read and write the registered dependency properties; the static
		/// fields below hold the registrations.
		/// </summary>
		public bool CenterInfoText { get => (bool)GetValue(CenterInfoTextProperty); set => SetValue(CenterInfoTextProperty, value); }
		
		public double ProgressFontSize { get => (double)GetValue(ProgressFontSizeProperty); set => SetValue(ProgressFontSizeProperty, value); }
		
		public Thickness ProgressBorderThickness  { get => (Thickness)GetValue(ProgressBorderThicknessProperty); set => SetValue(ProgressBorderThicknessProperty, value); }

		public Brush ProgressForeground { get => (Brush)GetValue(ProgressForegroundProperty); set => SetValue(ProgressForegroundProperty, value); }
		
		public double ProgressOpacity { get => (double)GetValue(ProgressOpacityProperty); set => SetValue(ProgressOpacityProperty, value); }

		/// <summary>
		/// No metadata is given, so CenterInfoText defaults to false.
		/// </summary>
		private static readonly DependencyProperty CenterInfoTextProperty = DependencyProperty.Register("CenterInfoText", typeof(bool), typeof(TestProgressView));
		
		private static readonly DependencyProperty ProgressFontSizeProperty = DependencyProperty.Register("ProgressFontSize", typeof(double), typeof(TestProgressView), new PropertyMetadata(12.0));
		
		/// <summary>
		/// The default is a thickness of 1.0 on all four sides.
		/// </summary>
		private static readonly DependencyProperty ProgressBorderThicknessProperty = DependencyProperty.Register("ProgressBorderThickness", typeof(Thickness), typeof(TestProgressView), new PropertyMetadata(new Thickness(1.0)));
		
		/// <summary>
		/// The default brush is fetched from SuiteProps.ResourceBrush once, when the static fields
		/// initialize, and is shared by every instance that doesn't set its own.
		/// </summary>
		private static readonly DependencyProperty ProgressForegroundProperty = DependencyProperty.Register("ProgressForeground", typeof(Brush), typeof(TestProgressView), new PropertyMetadata(SuiteProps.ResourceBrush("HighlightBrush")));
		
		private static readonly DependencyProperty ProgressOpacityProperty = DependencyProperty.Register("ProgressOpacity", typeof(double), typeof(TestProgressView), new PropertyMetadata(0.4));

	}
}
