using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Hardware.HardwareUI
{
	/// <summary>
	/// Dialog offering one firmware update; closing is blocked while the update runs, and Start
	/// disappears after a successful update.
	/// </summary>
	public class FirmwareUpdateViewModel : BaseDialogViewModel
	{

		/// <summary>
		/// Returns true only when the dialog closes with an OK-like result; returns false without a
		/// dialog when SuiteProps.Dialog is null.
		/// </summary>
		public static bool FirmwareUpdateDialog(IFirmwareUpdate firmwareUpdate)
		{
			// The firmware update may be started by level device, usually only outside the main thread.
			// So marshal the call if necessary.
			if (!Application.Current.Dispatcher.CheckAccess())
				return Application.Current.Dispatcher.Invoke(() =>
				{
					return FirmwareUpdateDialog(firmwareUpdate);
				});

			if (SuiteProps.Dialog == null)
				return false;

			var dlg = new FirmwareUpdateViewModel(firmwareUpdate);
			return SuiteProps.ShowDialog(dlg).IsOK();
		}

		readonly IFirmwareUpdate m_firmwareUpdate;

		public FirmwareUpdateViewModel(IFirmwareUpdate firmwareUpdate)
		{
			m_firmwareUpdate = firmwareUpdate;
			m_firmwareUpdate.Progress += OnProgress;
		
			Title = Resources.FirmwareUpdate;
			Buttons = new ObservableCollection<DialogButton> { new DialogButton(ButtonType.Start, () => CanStart), new DialogButton(ButtonType.OK, () => !IsStarted) };

			Prompt = string.Format(Resources.FirmwareUpdatePrompt, firmwareUpdate.VersionFrom, firmwareUpdate.VersionTo);
			CanClose = b => !IsStarted;	// prevent closing by window close button '[x]' while running firmware update! This can lead to unexpected device state.
		}

		/// <summary>
		/// Start is allowed once only: not while running, not after success, and not after any
		/// reported error state.
		/// </summary>
		bool CanStart => !IsStarted && !m_result.GetValueOrDefault() && !m_isError;

		double m_progress;
		string m_state;
		string m_prompt;
		public string Prompt { get => m_prompt; set => SetProperty(value, ref m_prompt); }

		bool m_isStarted;
		System.Nullable<bool> m_result;
		bool m_isError;

		void OnProgress(ProgressState state, int progress, string text)
		{
			string s = state.ToString();
			if (!string.IsNullOrEmpty(text))
				s += " (" + text + ")";
			State = s;
			Progress = progress;
			// An error state disables Start for the rest of the dialog's life, so the Update call
			// makes the buttons requery CanStart.
			if (state.IsError()) {
				m_isError = true;
				Update();
			}
		}

		public bool IsStarted
		{
			get => m_isStarted;
			set
			{
				if (SetProperty(value, ref m_isStarted))
				{
					Update();

					// Avoid auto close while running firmware update, although the [x] button is disabled while running this prevents possible ESC key usage.
					DisableSystemClose = m_isStarted;
				}
			}
		}
		public string State { get => m_state; set => SetProperty(value, ref m_state); }
		public double Progress { get => m_progress; set => SetProperty(value, ref m_progress); }

		async void DoUpdate()
		{
			// Null marks an update in progress or not yet run; it becomes true or false only when
			// the worker returns.
			m_result = null;
			DisableSystemClose = false;
			IsStarted = true;

			bool result = await Task<bool>.Factory.StartNew(() =>
			{
				// Update may call OnProgress outside the main thread. 
				// No marshalling is done because OnProgress only uses data binding, works in worker thread and is called oftenly.
				try
				{
					return m_firmwareUpdate.Update();
				}
				catch(Exception exc)
				{
					// Exceptions from the device become the shown state and count as a failed
					// update, so they never reach the async void caller.
					State = exc.Message;
					return false;
				}
			});

			m_result = result;
			// Resetting IsStarted re-enables the OK button and the [x] close, and makes the
			// buttons requery their state.
			IsStarted = false;
			if (m_result.GetValueOrDefault())
			{
				// After success the Start button is removed, leaving only OK to close the dialog.
				Buttons.Remove(Buttons.FirstOrDefault(b => b.ButtonType == ButtonType.Start));
				Prompt = Resources.FirmwareUpdated;
			}
		}

		public override void Close(ButtonType buttonType)
		{
			// The button that starts the update is routed through this branch and never closes
			// the dialog.
			if (buttonType == ButtonType.Start)
			{ 
				if (CanStart)
					DoUpdate();
			}
			else
			{
				// Any close request while running is ignored, so the device is not left
				// mid-update.
				if (IsStarted)
					return;
				// The dialog result is Close only after a successful update, otherwise Cancel, so
				// FirmwareUpdateDialog reports success only then.
				base.Close(m_result.GetValueOrDefault() ? ButtonType.Close : ButtonType.Cancel);
			}
		}

		protected override FrameworkElement GenerateView() => new FirmwareUpdateView(this);
	}
}
