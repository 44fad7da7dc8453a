/*
 * Builds a calibration reminder dialog for one transducer. The constructor reads the calibration
 * settings, decides whether calibrator contact details are shown, and sets the title and icon.
 * Assigning Transducer composes Message from that transducer's calibration record and the
 * configured calibration period. OpenWebPageCommand opens the calibrator homepage, and
 * GenerateView builds the view around this instance.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudModule.Views.Common;

// ReSharper disable once CheckNamespace

namespace Modules.AudModule.ViewModels.Common
{
	public class CalibrationMessageDialogViewModel : BaseDialogViewModel
	{
		private readonly CalibrationSettings m_settings;
		private ITransducer m_transducer;
		private string m_message;
		private bool m_showInfo;

		public CalibrationMessageDialogViewModel(CalibrationSettings settings)
		{
			m_settings = settings;
			OpenWebPageCommand = new ManualCommand(OpenWebPage);
			// ShowInfo starts true when any one of address, homepage or phone number is non-null;
			// an empty string still counts as present.
			m_showInfo = m_settings.CalibratorAddress != null || m_settings.CalibratorHomepage != null || m_settings.CalibratorPhoneNumber != null;
			m_title = Resources.Calibration;
			m_icon = new CalibrationIcon();
		}

		private void OpenWebPage()
		{
			string address = m_settings.CalibratorHomepage;
			Process.Start(address.StartsWith("http", true, System.Globalization.CultureInfo.CurrentCulture) ? address : "http://" + address);
		}


		public CalibrationSettings Settings => m_settings;

		public ITransducer Transducer
		{
			get => m_transducer;
	        set
			{
		        if (value == m_transducer)
			        return;
				m_transducer = value;
				// The setter reads the calibration record of the new transducer straight away, so
				// it expects a non-null transducer.
				var calibration = m_transducer.Calibration;
				if (!calibration.IsCalibrated())
				{
					Message = Resources.Transducer_Never_Calibrated + ": " + Transducer.LocalName;
				}
				else
				{
					// The due date is the last calibration time plus CalibrationPeriod months; a
					// calibration on 15 March with a period of 12 gives a due date of 15 March the
					// next year.
					DateTime dCalibrationDate = calibration.GetTime().AddMonths(m_settings.CalibrationPeriod);
					// Today's date, taken at midnight, is compared with the due date: before it
					// the text says the transducer needs calibration by that date, otherwise it
					// says calibration was due by then.
					Message = DateTime.Now.Date < dCalibrationDate ? Transducer.LocalName + Resources._Need_to_be_calibrated_before_ + dCalibrationDate.ToLongDateString() : Transducer.LocalName + Resources._should_have_been_calibrated_before_ + dCalibrationDate.ToLongDateString();
				}
				// Only Transducer is announced here; Message raised its own notification through
				// SetProperty.
				OnPropertyChanged();
			}
		}

		public string Message
		{
			get => m_message;
			set => SetProperty(value, ref m_message);
		}

		public bool ShowInfo
		{
			get => m_showInfo;
			set => SetProperty(value, ref m_showInfo);
		}


		public ICommand OpenWebPageCommand { get; }

		#region Abstract Method Implementation

		protected override FrameworkElement GenerateView()
		{
			return new CalibrationMessageDialogView(this);
		}

		#endregion
	}
}
