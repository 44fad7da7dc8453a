using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using JetBrains.Annotations;
namespace Modules.AudBaseModule.ViewModels
{
	/// <summary>
	/// Encapsulates masking signals that can be used with a speech test.
	/// </summary>
	public class MaskingSignalsViewModel : BaseViewModel
	{
		#region Private fields

		private MaskingSignalViewModel m_selectedMaskingSignalViewModel;
		private MaskingSignalViewModel m_inputBasedMaskingSignal;

		/// <summary>
		/// Base masking signals are the ones included by default in the test, e.g. Speech,
		/// Speech Spectrum, and dependent on the module context can be modified by externally
		/// defined signals, etc.
		/// </summary>
		private readonly ObservableCollection<MaskingSignalViewModel> m_baseMaskingSignals = new ObservableCollection<MaskingSignalViewModel>();
		private readonly ObservableCollection<MaskingSignalViewModel> m_maskingSignals = new ObservableCollection<MaskingSignalViewModel>();

		#endregion

		/// <summary>
		/// Ctor.
		/// </summary>
		public MaskingSignalsViewModel([NotNull] IEnumerable<SignalType> baseSignals, ICustomSignalManager signalManager = null,
			CustomSignalType customSignalType = default(CustomSignalType))
		{
			foreach (var sig in baseSignals)
				m_baseMaskingSignals.Add(new MaskingSignalViewModel(sig));
			// Custom signals are added only when a manager is given and a non-default custom
			// signal type is asked for.
			if (signalManager != null && customSignalType != default(CustomSignalType))
			{
				// Find the mask signals using the custom signal manager
				foreach (var cs in signalManager.CustomSignals)
				{
					// The custom signal type is treated as flags: any shared bit admits the
					// signal.
					if ((cs.SignalType & customSignalType) != default(CustomSignalType))
						m_baseMaskingSignals.Add(new MaskingSignalViewModel(cs));
				}
			}

			// Must run before the initial selection below, since MaskingSignals is empty until it
			// is filled here.
			UpdateMaskingSignalOptions();

			// Set initial masking signal
			SelectedMaskingSignalViewModel = MaskingSignals.FirstOrDefault();
		}

		/// <summary>
		/// Gets the currently available masking signals.
		/// </summary>
		public ObservableCollection<MaskingSignalViewModel> MaskingSignals => m_maskingSignals;

		/// <summary>
		/// Gets/sets the currently selected signal type. Setting will result in selecting the
		/// corresponding view model.
		/// </summary>
		public SignalType SignalType
		{
			get { return m_selectedMaskingSignalViewModel?.SignalType ?? SignalType.None; }
			set
			{
				// A signal type not among the current options leaves the selection unchanged.
				var newVm = m_maskingSignals.FirstOrDefault(n => n.SignalType == value);
				if (newVm != null)
					SelectedMaskingSignalViewModel = newVm;
			}
		}

		/// <summary>
		/// Gets/sets the currently selected masking signal view model. Setting should only be done internally.
		/// </summary>
		public MaskingSignalViewModel SelectedMaskingSignalViewModel
		{
			get { return m_selectedMaskingSignalViewModel; }
			set
			{
				// SignalType is derived from the selected view model, so it is raised only when
				// the selection actually changes.
				if (SetProperty(value, ref m_selectedMaskingSignalViewModel))
					OnPropertyChanged(nameof(SignalType));
			}
		}

		/// <summary>
		/// Gets/sets the masking signal view model that should be included in the list of generally available masking signals.
		/// </summary>
		public MaskingSignalViewModel InputBasedMaskingSignal
		{
			get { return m_inputBasedMaskingSignal; }
			set
			{
				if (SetProperty(value, ref m_inputBasedMaskingSignal))
				{
					// Rebuilding the options always resets the selection to the first option, even
					// when the previous one is still listed.
					UpdateMaskingSignalOptions();
					// Set initial masking signal
					SelectedMaskingSignalViewModel = MaskingSignals.FirstOrDefault();
				}
			}
		}

		/// <summary>
		/// Updates the masking signal view models based on any base setups.
		/// </summary>
		private void UpdateMaskingSignalOptions()
		{
			// The list is rebuilt in place so bound views keep the same collection instance; the
			// input-based signal always comes last.
			m_maskingSignals.Clear();
			foreach (var ms in m_baseMaskingSignals)
				m_maskingSignals.Add(ms);
			if (InputBasedMaskingSignal != null)
				m_maskingSignals.Add(InputBasedMaskingSignal);
		}
	}
}
