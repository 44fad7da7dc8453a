/*
 * Dialog view model that tells the user about a transducer's calibration state and, when
 * calibrator contact details exist, offers a command to open the calibrator's homepage. Assigning
 * Transducer builds the Message text from the last calibration time plus the configured period in
 * months. GenerateView binds a CalibrationMessageDialogView to this instance.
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
using Modules.AudModule.Views.AudCommon;

namespace Modules.AudBaseModule.ViewModels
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
			// ShowInfo starts true when any of the calibrator address, homepage or phone number is
			// set, and nothing here recomputes it later.
			m_showInfo = m_settings.CalibratorAddress != null || m_settings.CalibratorHomepage != null || m_settings.CalibratorPhoneNumber != null;
			m_title = Resources.Calibration;
			m_icon = new CalibrationIcon();
		}

		#region Public methods

		private void OpenWebPage()
		{
			var address = m_settings.CalibratorHomepage;
			Process.Start(address.StartsWith("http", true, null) ? address : "http://" + address);
		}

		#endregion

		#region Public properties

		public CalibrationSettings Settings => m_settings;

		public ITransducer Transducer
		{
			get { return m_transducer; }
			set
			{
				if (value == m_transducer) return;
				m_transducer = value;
				var cal = m_transducer.Calibration;
				if (!cal.IsCalibrated())
					Message = Resources.Transducer_Never_Calibrated + ": " + Transducer.LocalName;
				else
				{
					// Expiry is the calibration time plus CalibrationPeriod months; with a period
					// of 12 and a calibration 11 months ago, expiry is one month ahead, so the
					// before-date message is chosen, with the disabled-after-expiration note added
					// when DenyExpired is set.
					var expireDate = cal.GetTime().AddMonths(m_settings.CalibrationPeriod);
					if (DateTime.Now.Date < expireDate)
					{
						var msg = Transducer.LocalName + Resources.Calibration_NeedToBeCalibratedBeforeDate + expireDate.ToLongDateString();
						if (m_settings.DenyExpired)
							msg += "\n\n" + Resources.Calibration_DisabledAfterExpiration;
						Message = msg;
					}
					else
						Message = Transducer.LocalName + Resources.Calibration_ShouldHaveBeenCalibratedBeforeDate + expireDate.ToLongDateString();
				}
				OnPropertyChanged(nameof(Transducer));
			}
		}

		public string Message
		{
			get { return m_message; }
			set { SetProperty(value, ref m_message, nameof(Message)); }
		}

		public bool ShowInfo
		{
			get { return m_showInfo; }
			set { SetProperty(value, ref m_showInfo, nameof(ShowInfo)); }
		}

		public ICommand OpenWebPageCommand { get; }

		#endregion

		#region Overridden members

		protected override FrameworkElement GenerateView() => new CalibrationMessageDialogView(this);

		#endregion
	}
}
