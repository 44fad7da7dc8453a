/*
 * Builds the list of masking signals offered for selection. Each base signal type gets one entry,
 * followed by every custom signal from the manager whose type flags overlap the requested custom
 * type. Each entry carries the signal, a display name and, for custom signals, a tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using JetBrains.Annotations;

namespace Modules.AudModule.ViewModels.Common
{

	public class MaskingSignalsViewModel : BaseViewModel
	{
		private MaskingSignalViewModel m_selectedMaskingSignalViewModel;
		private readonly List<MaskingSignalViewModel> m_maskingSignals = new List<MaskingSignalViewModel>();

		public MaskingSignalsViewModel([JetBrains.Annotations.NotNull]IEnumerable<SignalType> baseSignals, ICustomSignalManager signalManager = null, CustomSignalType customSignalType = CustomSignalType.None)
		{
			foreach (SignalType signal in baseSignals)
			{
				m_maskingSignals.Add(new MaskingSignalViewModel(signal));
			}

			// Returning here leaves SelectedMaskingSignalViewModel null, even when base signals
			// were added.
			if (signalManager == null || customSignalType == CustomSignalType.None)
				return;
			foreach (ICustomSignal signal in signalManager.CustomSignals)
			{
				// Flag test: a custom signal qualifies when it shares at least one flag with
				// customSignalType.
				if ((signal.SignalType & customSignalType) != CustomSignalType.None)
				{
					m_maskingSignals.Add(new MaskingSignalViewModel(signal));
				}
			}
			// Preselects the first entry; this is reached only when custom signals were
			// considered.
			m_selectedMaskingSignalViewModel = m_maskingSignals.FirstOrDefault();
		}


		public List<MaskingSignalViewModel> MaskingSignals => m_maskingSignals;

		public MaskingSignalViewModel SelectedMaskingSignalViewModel
		{
			get => m_selectedMaskingSignalViewModel;
			set => SetProperty(value, ref m_selectedMaskingSignalViewModel);
		}
	}

	public class MaskingSignalViewModel
	{
		private readonly SignalType m_signal;
		private readonly string m_name;
		private readonly string m_toolTip;

		public MaskingSignalViewModel(ICustomSignal customSignal)
		{
			m_signal = customSignal.Signal;
			m_name = customSignal.Name;
			m_toolTip = customSignal.ToolTip;
		}

		public MaskingSignalViewModel(SignalType signal)
		{
			m_signal = signal;
			// For base signals the name comes from the enum localization converter and the tooltip
			// stays null.
			m_name = Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(signal);
		}


		public SignalType Signal => m_signal;

	    public string Name => m_name;

	    public string ToolTip => m_toolTip;
	}
}
