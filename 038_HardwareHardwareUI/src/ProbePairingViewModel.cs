/*
 * Runs a dialog for pairing probes on the left and right side. Two per-side view models read
 * connection state from one shared probe state monitor. The dialog refreshes them when the monitor
 * raises StateChanged. It recomputes its Start and Stop buttons when either side reports an
 * IsReadyToPair or IsListening change. Start marks each ready side as pairing and enables pairing
 * for those sides on the monitor, and Stop reverses this. Deactivation unsubscribes and switches
 * pairing off if it is still running.
 */
using Common.Config.TestSettings;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Hardware.HardwareUI
{
	/// <summary>
	/// Exposes one side's pairing and connection state for binding. The connection values are read
	/// live from the monitor on each get, so Update must be called for bindings to see them change.
	/// </summary>
	public class SingleProbePairingViewModel : PropertyChangeHelper
	{
		readonly IRemProbeStateMonitor m_stateMonitor;

		public SingleProbePairingViewModel(Earside earside, IRemProbeStateMonitor probeStateMonitor)
		{
			m_earside = earside;
			m_stateMonitor = probeStateMonitor;
		}

		readonly Earside m_earside;
		public Earside Earside => m_earside;
		/// <summary>
		/// Gray while the side is not connected; once connected, blue for the left side and red for
		/// any other side.
		/// </summary>
		public Color IndicatorColor
		{
			get
			{
				if (!IsConnected)
					return Colors.Gray;
				return m_earside == Earside.Left ? Colors.Blue : Colors.Red;
			}
		}

		bool m_isEnabled = true;
		public bool IsEnabled
		{
			get => m_isEnabled;
			set
			{
				// IsReadyToPair and IsListening depend on IsEnabled, so their notices are raised
				// here too. The dialog listens for exactly these two to refresh its buttons.
				if(SetProperty(value, ref m_isEnabled))
				{
					OnPropertyChanged(nameof(IsReadyToPair));
					OnPropertyChanged(nameof(IsListening));
				}
			}
		}
		public bool IsReadyToPair => IsEnabled && !IsConnected;
		/// <summary>
		/// True while enabled and either waiting for a probe or pairing; for example, an enabled
		/// side that is connected but still marked pairing keeps listening.
		/// </summary>
		public bool IsListening => IsEnabled && (IsReadyToPair || IsPairing);

		bool m_isPairing;
		public bool IsPairing { get => m_isPairing; set => SetProperty(value, ref m_isPairing); }
		public bool IsConnected => m_stateMonitor.IsConnected(m_earside);
		public bool IsReady => m_stateMonitor.IsReady(m_earside);
		public string Serial => m_stateMonitor.GetSerial(m_earside);
		public string LastSerial => m_stateMonitor.GetLastConnectedSerial(m_earside);
		/// <summary>
		/// Raises notices for every monitor-derived value shown here except LastSerial.
		/// </summary>
		public void Update()
		{
			OnPropertyChanged(nameof(IsConnected));
			OnPropertyChanged(nameof(IsReadyToPair));
			OnPropertyChanged(nameof(IsListening));
			OnPropertyChanged(nameof(IsReady));
			OnPropertyChanged(nameof(Serial));
			OnPropertyChanged(nameof(IndicatorColor));
		}
	}

	public class ProbePairingViewModel : BaseDialogViewModel
	{
		/// <summary>
		/// Shows the dialog on the UI thread and discards its result.
		/// </summary>
		public static void Show(IRemProbeStateMonitor probeStateMonitor)
		{
			// This may be started by level device, usually only outside the main thread.
			// So marshal the call if necessary.
			if(!Application.Current.Dispatcher.CheckAccess())
			{
				// Re-enters Show on the dispatcher thread and waits for that call to return.
				Application.Current.Dispatcher.Invoke(() => Show(probeStateMonitor));
				return;
			}

			var dlg = new ProbePairingViewModel(probeStateMonitor);
			SuiteProps.ShowDialog(dlg).IsOK();
		}

		readonly IRemProbeStateMonitor m_probeState;
		readonly bool m_swapEarsides;

		public ProbePairingViewModel(IRemProbeStateMonitor probeStateMonitor)
		{
			m_probeState = probeStateMonitor;

			var settings = SuiteProps.GetSetting<GeneralSettings>();
			// If the settings object is missing, the sides count as swapped.
			m_swapEarsides = settings?.SwitchDualGraphs ?? true;

			PairingViewModel = new SingleProbePairingViewModel[] { 
				new SingleProbePairingViewModel(Earside.Left, probeStateMonitor), 
				new SingleProbePairingViewModel(Earside.Right, probeStateMonitor)
			};
			m_probeState.StateChanged += OnProbeStateChanged;
			// Both sides share one handler that watches only for changes in availability.
			PairingViewModel[0].PropertyChanged += OnPairingViewModelPropertyChanged;
			PairingViewModel[1].PropertyChanged += OnPairingViewModelPropertyChanged;

			Buttons = new List<DialogButton>() { 
				new DialogButton(ButtonType.Start, () => CanStart) { HorizontalAlignment = HorizontalAlignment.Left }, 
				new DialogButton(ButtonType.Stop, () => IsStarted) { HorizontalAlignment = HorizontalAlignment.Left }, 
				new DialogButton(ButtonType.OK) { HorizontalAlignment = HorizontalAlignment.Right }
			};
			Icon = new WirelessIcon();
			Title = Resources.Pair;
			var mc = SuiteProps.Resolve<IModuleController>();
			if(mc != null)
				HelpCommand = new Command(() => mc.ShowHelp("REM.ProbePairing"));
		}

		public bool SwapEarsides => m_swapEarsides; // Use this setting to set tab headers for pairing.

		void OnProbeStateChanged(IRemProbeStateMonitor.StateChange change, Earside earside, IRemProbeStateMonitor stateMonitor)
		{
			// A dual-like side refreshes both entries; otherwise the side's Index selects the
			// array entry.
			if(earside.IsLikeDualSide())
			{
				PairingViewModel[0].Update();
				PairingViewModel[1].Update();
			}
			else
				PairingViewModel[earside.Index()].Update();
		}

		void OnPairingViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs agrs)
		{
			switch(agrs.PropertyName)
			{
				case nameof(SingleProbePairingViewModel.IsReadyToPair):
				case nameof(SingleProbePairingViewModel.IsListening):
					Update();
					break;
			}
		}

		public SingleProbePairingViewModel[] PairingViewModel { get; }
		/// <summary>
		/// Start is offered when at least one side is ready to pair and no side is pairing yet.
		/// </summary>
		public bool CanStart => PairingViewModel.Any(b => b.IsReadyToPair) && !IsStarted;
		public bool IsStarted => PairingViewModel.Any(b => b.IsPairing);

		void StartPairing()
		{
			SuiteProps.StartWaitCursor();
			var earside = Earside.None;
			// Casts indices 0 and 1 to Earside and merges each ready side with Intersect into the
			// single value passed to the monitor.
			for (int i = 0; i < 2; i++)
			{
				if (PairingViewModel[i].IsReadyToPair)
				{
					earside = earside.Intersect((Earside)i);
					PairingViewModel[i].IsPairing = true;
				}
			}
			// Reached only through the CanStart check in Close, so at least one side was ready.
			m_probeState.EnablePairing(earside, true);
			Update();
		}

		void StopPairing()
		{
			var earside = Earside.None;
			for (int i = 0; i < 2; i++)
			{
				if (PairingViewModel[i].IsPairing)
				{
					earside = earside.Intersect((Earside)i);
					PairingViewModel[i].IsPairing = false;
				}
			}
			// Nothing was pairing, so the monitor is left untouched.
			if (earside == Earside.None)
				return;
			m_probeState.EnablePairing(earside, false);
			Update();
		}

		protected override void Deactivate()
		{
			m_probeState.StateChanged -= OnProbeStateChanged;
			// Pairing still running when the dialog goes away is switched off for both sides, not
			// just the ones started.
			if (IsStarted)
				m_probeState.EnablePairing(Earside.Both, false);
			base.Deactivate();
		}

		public override void Close(ButtonType buttonType)
		{
			switch(buttonType)
			{
				// Start and Stop act in place and keep the dialog open; any other button closes it
				// as Cancel.
				case ButtonType.Start: if (CanStart) StartPairing(); break;
				case ButtonType.Stop: if (IsStarted) StopPairing(); break;
				default:
					base.Close(ButtonType.Cancel);
					break;
			}
		}

		protected override FrameworkElement GenerateView() => new ProbePairingView(this);
	}
}
