/*
 * A WPF user control that holds a calibration popup, which a close button handler shuts, and a
 * Compact flag that scales its indicator. Setting Compact, through the bool constructor or the
 * property, runs a change callback that sets IndicatorScale to 0.75 when true or 1 when false. The
 * attached HideMark flag can be set on any element.
 */
namespace Modules.AudModule.Views.AudCommon
{
	using System.Windows;
	using System.Windows.Controls;

	public partial class InputGainControl : UserControl
	{
		public InputGainControl()
		{
			InitializeComponent();
		}

		public InputGainControl(bool isCompact)
		{
			// Compact is set before the markup loads. Passing false leaves Compact at its default,
			// so the callback does not run and IndicatorScale stays 1.
			Compact = isCompact;
			InitializeComponent();
		}

		public InputGainControl(object context)
		{
			DataContext = context;
			InitializeComponent();
		}

		private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
		{
			CalibrationPopup.IsOpen = false;
		}

		public double IndicatorScale
		{
			get { return (double)GetValue(IncidatorScaleProperty); }
			set { SetValue(IncidatorScaleProperty, value); }
		}

		private static readonly DependencyProperty IncidatorScaleProperty =
			DependencyProperty.Register(nameof(IndicatorScale), typeof(double), typeof(InputGainControl), new PropertyMetadata(1d));

		/// <summary>
		/// Registered without metadata, so GetHideMark returns false for any element where it was
		/// never set.
		/// </summary>
		private static readonly DependencyProperty HideMarkProperty = DependencyProperty.RegisterAttached(
			"HideMark",
			typeof(bool),
			typeof(InputGainControl));

		public static void SetHideMark(DependencyObject o, bool value)
		{
			o.SetValue(HideMarkProperty, value);
		}
		public static bool GetHideMark(DependencyObject o)
        {
			return (bool)o.GetValue(HideMarkProperty);
		}

		private static readonly DependencyProperty CompactProperty =
			DependencyProperty.Register(nameof(Compact), typeof(bool), typeof(InputGainControl),
				new PropertyMetadata(OnCompactChanged));

		/// <summary>
		/// The callback runs only when the value actually changes, for example false to true, which
		/// gives a scale of 0.75.
		/// </summary>
		private static void OnCompactChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			(d as InputGainControl).IndicatorScale = (bool)e.NewValue ? 0.75 : 1;
		}

		public bool Compact
		{
			get { return (bool)GetValue(CompactProperty); }
			set { SetValue(CompactProperty, value); }
		}
	}
}
