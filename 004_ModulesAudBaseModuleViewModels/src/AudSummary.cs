/*
 * Builds one ear's short summary strings for SRT, unaided and aided word recognition, MCL, UCL and
 * QuickSIN from the first Aud session's data sets. The constructor subscribes to settings, the
 * session list, the shown-tests list and the view model, then creates the calculators and binds a
 * session. UpdateData is the central refresh that the event handlers call. It recomputes SRT, then
 * rebinds the word-recognition and QuickSIN data sets, moving each CollectionChanged subscription
 * from the old object to the new one. SRT and WR curves are only resolved once OutputViewModel is
 * set, because the selected output's transducer drives every curve lookup.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Data.Aud.QuickSin;
using Common.Data.Aud.Speech;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Common.Interfaces;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
	/// <summary>
	/// Each instance stays fixed to one ear, since m_earside is readonly and every data lookup and
	/// sender check filters by it.
	/// </summary>
	public class AudSummary : PropertyChangeHelper
	{
		#region Constructors
		/// <summary>
		/// m_outputsViewModel is still null here, so the initial UpdateData leaves the SRT and WR
		/// curves unset and computes only QuickSIN. They are filled in once OutputViewModel is
		/// assigned.
		/// </summary>
		public AudSummary(Earside earside, BaseAudViewModel audViewModel)
		{
			m_earside = earside;
			m_audViewModel = audViewModel;

			SrtSettings.PropertyChanged += OnSpeechRecognitionSettingsPropertyChanged;
			WrSettings.PropertyChanged += OnWordRecognitionSettingsPropertyChanged;
			AudSettings.GeneralSpeechSettings.NormCurveSettings.PropertyChanged += OnNormCurveSettingsPropertyChanged;

			ModuleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;

			AudSettings.ShownTestSettings.TestsToShow.CollectionChanged += OnShownTestsCollectionChanged;

			// The norm curve is the first curve of the selected norm-curve set. It is null when
			// nothing is selected or the set has no curves.
			m_srtCalculator = new SrtCalculator(ToSrtCalculationMethod(SrtSettings.SrtCalcualtionMethod)) { NormCurve = AudSettings.GeneralSpeechSettings.NormCurveSettings.SelectedCurve?.Curves?.FirstOrDefault() };
			m_wrCalculator = new WrCalculator(WrSettings.WrCalcualtionMethod, null);
			// Both WR calculators start with the same method, and
			// OnWordRecognitionSettingsPropertyChanged keeps them in step. The second one receives
			// the aided curves in UpdateWr.
			m_aidedWrCalculator = new WrCalculator(WrSettings.WrCalcualtionMethod, null);

			m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;

			// When no Aud session exists yet, this binds null, and
			// OnCurrentSessionsCollectionChanged binds the session once it is added.
			UpdateDataSet(ModuleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud));
		}
		#endregion

		#region Methods
		/// <summary>
		/// Null is accepted and simply unbinds. The subscription is moved before UpdateData so that
		/// changes in a session that has been replaced no longer trigger refreshes.
		/// </summary>
		public void UpdateDataSet(ISession session)
		{
			if (m_currentSession != null)
				m_currentSession.CollectionChanged -= OnCurrentSessionCollectionChanged;

			m_currentSession = session;

			if (m_currentSession != null)
				m_currentSession.CollectionChanged += OnCurrentSessionCollectionChanged;

			UpdateData();
		}

		/// <summary>
		/// Returns true only when the bound set changed, and in that case UpdateQuickSin has
		/// already run; UpdateData relies on this to compute exactly once. The set is null when the
		/// session has no QuickSIN entry or that entry is not a QuickSinDataSet.
		/// </summary>
		private bool UpdateQuickSinDataset()
		{
			var dataSet = m_currentSession?.FirstOrDefault(n => n.TestId == TestId.QuickSin) as QuickSinDataSet;

			if (m_quickSinDataSet == dataSet)
				return false;

			if (m_quickSinDataSet != null)
				m_quickSinDataSet.CollectionChanged -= OnQuickSinDataSetCollectionChanged;

			m_quickSinDataSet = dataSet;

			if (m_quickSinDataSet != null)
				m_quickSinDataSet.CollectionChanged += OnQuickSinDataSetCollectionChanged;

			UpdateQuickSin();
			return true;
		}

		private void UpdateQuickSin()
		{
			if (m_quickSinDataSet == null)
			{
				// The QuickSinAvgSNRLoss setter notifies only its own name, so QuickSinText is
				// raised explicitly here and below.
				QuickSinAvgSNRLoss = null;
				OnPropertyChanged(nameof(QuickSinText));
				return;
			}

			var dataPointsForEarside = m_quickSinDataSet.Where(d => d.Earside == m_earside);
			// The count check guards Average, which throws on an empty sequence. For example,
			// points with losses 2, 3 and 5 average to 3.33, which QuickSinText shows as "3".
			if (dataPointsForEarside != null && dataPointsForEarside.Count() > 0)
				QuickSinAvgSNRLoss = dataPointsForEarside.Select(x => x.SnrLoss).Average();
			else
				QuickSinAvgSNRLoss = null;

			OnPropertyChanged(nameof(QuickSinText));
		}

		private void OnQuickSinDataSetCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			UpdateQuickSin();
		}

		/// <summary>
		/// Without an SRT data set or an outputs view model, the calculator keeps whatever curve it
		/// had, but both notifications are still raised.
		/// </summary>
		public void UpdateSrt()
		{
			if (m_currentSession?.FirstOrDefault(n => n.TestId == TestId.SpeechRecognition) is SpeechRecognitionDataSet srtDataSet && m_outputsViewModel != null)
			{
				// Look for transducer specific films, then fall back to none.
				var curve = srtDataSet.GetCommonData(m_earside, m_outputsViewModel.SelectedOutputViewModel?.Transducer, this.AudioMode);
				if (curve == null)
					curve = srtDataSet.GetCommonData(m_earside, null, this.AudioMode);
				m_srtCalculator.CurveData = curve;
			}

			// The calculator reference never changes, so this notification is how bindings to its
			// values learn that its curve was replaced.
			OnPropertyChanged(nameof(SrtCalculator));
			OnPropertyChanged(nameof(SrtText));
		}

		public bool UpdateWrDataSet()
		{
			var dataSet = m_currentSession?.FirstOrDefault(n => n.TestId == TestId.WordRecognition) as WordRecognitionDataSet;

			if (m_wordRecognitionDataSet == dataSet)
				return false;

			if (m_wordRecognitionDataSet != null)
				m_wordRecognitionDataSet.CollectionChanged -= OnWordRecognitionDataSetCollectionChanged;

			m_wordRecognitionDataSet = dataSet;

			if (dataSet != null)
				m_wordRecognitionDataSet.CollectionChanged += OnWordRecognitionDataSetCollectionChanged;

			UpdateWr();
			return true;
		}

		/// <summary>
		/// Resolves four curves: unaided threshold, aided threshold (the last argument true), MCL
		/// and UCL. Each lookup tries the selected output's transducer first, then no transducer.
		/// Nothing happens until both the data set and the outputs view model are present.
		/// </summary>
		private void UpdateWr()
		{
			if (m_wordRecognitionDataSet != null && m_outputsViewModel != null)
			{
				// Look for transducer specific films, then fall back to none.
				var wrCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.Threshold, m_outputsViewModel.SelectedOutputViewModel?.Transducer, this.AudioMode, false);
				if (wrCurve == null)
					wrCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.Threshold, null, this.AudioMode, false);
				m_wrCalculator.Curve = wrCurve;
				OnPropertyChanged(nameof(WrText));

				var aidedCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.Threshold, m_outputsViewModel.SelectedOutputViewModel?.Transducer, this.AudioMode, true);
				if (aidedCurve == null)
					aidedCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.Threshold, null, this.AudioMode, true);
				m_aidedWrCalculator.Curve = aidedCurve;
				OnPropertyChanged(nameof(WrAidedText));

				// MCL
				var mclCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.MCL, m_outputsViewModel.SelectedOutputViewModel?.Transducer, this.AudioMode, false);
				if (mclCurve == null)
					mclCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.MCL, null, this.AudioMode, false);
				// MCL and UCL curve objects are rebound only when the lookup returns a different
				// object. Changes inside the same object instead arrive through
				// OnMclDataCollectionChanged or OnUclDataCollectionChanged.
				if (m_mclData != mclCurve)
				{
					if (m_mclData != null)
						m_mclData.CollectionChanged -= OnMclDataCollectionChanged;

					m_mclData = mclCurve;

					if (m_mclData != null)
						m_mclData.CollectionChanged += OnMclDataCollectionChanged;

					UpdateMcl();
				}

				// UCL
				var uclCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.UCL, m_outputsViewModel.SelectedOutputViewModel?.Transducer, this.AudioMode);
				if (uclCurve == null)
					uclCurve = m_wordRecognitionDataSet.GetCommonData(m_earside, ThresholdType.UCL, null, this.AudioMode);
				if (m_uclData != uclCurve)
				{
					if (m_uclData != null)
						m_uclData.CollectionChanged -= OnUclDataCollectionChanged;

					m_uclData = uclCurve;

					if (m_uclData != null)
						m_uclData.CollectionChanged += OnUclDataCollectionChanged;

					UpdateUcl();
				}
			}
		}

		/// <summary>
		/// Takes the first item's integer Level as the MCL value. It is null when there is no curve
		/// or the curve is empty. The Mcl setter raises MclText only on a real change.
		/// </summary>
		private void UpdateMcl()
		{
			int? mcl = m_mclData?.FirstOrDefault()?.Level;
			Mcl = mcl.HasValue ? (double?)mcl.Value : null;
		}

		private void UpdateUcl()
		{
			int? ucl = m_uclData?.FirstOrDefault()?.Level;
			Ucl = ucl.HasValue ? (double?)ucl.Value : null;
		}

		private void OnUclDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The ear check ignores curve objects from another ear that might share this handler.
			if (sender is SpeechCurveData data && data.Earside == m_earside)
				UpdateUcl();
		}

		private void OnMclDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (sender is SpeechCurveData data && data.Earside == m_earside)
				UpdateMcl();
		}
		#endregion

		#region Properties
		private BaseAudViewModel AudViewModel => m_audViewModel;
		private IModuleController ModuleController => m_audViewModel.ModuleController;
		private AudSettings AudSettings => m_audViewModel.AudSettings;
		private SpeechRecognitionSettings SrtSettings => AudSettings.SpeechRecognitionSettings;
		private WordRecognitionSettings WrSettings => AudSettings.WordRecognitionSettings;

		private AudioMode AudioMode => this.AudViewModel.CurrentAudioMode;

		/// <summary>
		/// Example: Level 35 with masking 50 gives the Srt label, a thin space, the transducer
		/// name, then ", 35(50) dB", using hair and narrow no-break spaces. The ", " prefix is
		/// added whether or not a transducer name came first.
		/// </summary>
		public string SrtText
		{
			get
			{
				string text = $"{Resources.Srt}:\u2009";

				if (SrtCalculator?.Level != null)
				{
					if (SrtCalculator.CurveData?.TransducerData?.Transducer != null)
						text += SuiteProps.ResourceEnumString(SrtCalculator.CurveData.TransducerData?.Transducer?.Type);
					text += GetLevelText(SrtCalculator.Level, SrtCalculator.MaskingLevel, ",\u2009");
				}
				else
					text += "-";

				return text;
			}
		}

		/// <summary>
		/// Example: score 88.4 at level 40 without masking gives the Wr label, the transducer, ",
		/// 88%" and "40 dB". Without a score, an invalid status shows as its localized name, and
		/// anything else shows "-".
		/// </summary>
		private string GetWrText(bool aided)
		{
			var calc = aided ? AidedWrCalculator : WrCalculator;
			var text = (aided ? Resources.WrAided : Resources.Wr) + ":\u2009";
			if (calc.Score.HasValue)
			{
				if (calc.Curve?.TransducerData?.Transducer != null)
					text += SuiteProps.ResourceEnumString(calc.Curve.TransducerData?.Transducer?.Type);
				text += $", {calc.Score:F0}%\u2009";
				text += GetLevelText(calc.Level, calc.MaskingLevel);
			}
			else if (calc.Status.IsInvalid())
				text += SuiteProps.ResourceEnumString(calc.Status);
			else
				text += "-";
			return text;
		}

		public string WrText => GetWrText(false);

		public string WrAidedText => GetWrText(true);

		/// <summary>
		/// Reads the curve's first item directly rather than the Mcl or Ucl property, so the
		/// masking level can be shown too.
		/// </summary>
		private string GetMclUclText(bool ucl)
		{
			var data = ucl ? m_uclData : m_mclData;
			var item = data?.FirstOrDefault();
			var text = (ucl ? Resources.Ucl : Resources.Mcl) + ":\u2009";
			if (item != null)
				text += GetLevelText(item.Level, item.MaskingLevel);
			else
				text += "-";
			return text;
		}

		public string MclText => GetMclUclText(false);

		public string UclText => GetMclUclText(true);

		public string QuickSinText
		{
			get
			{
				// Returns an empty string when QuickSIN is not among the shown tests, which hides
				// the entry entirely. OnShownTestsCollectionChanged re-raises this text when that
				// list changes.
				if (!AudSettings.ShownTestSettings.TestsToShow.Any(t => t == TestId.QuickSin))
					return string.Empty;

				string text = Resources.QuickSIN_Short + "\u2009";
				if (QuickSinAvgSNRLoss != null)
					text += $"{QuickSinAvgSNRLoss:F0}\u202F{Resources.dB}";
				else
					text += "-";
				return text;
			}
		}

		/// <summary>
		/// Returns an empty string for a null level, so callers append nothing. Example: level 42.6
		/// with masking 60 and no prefix gives "43(60) dB", with a hair space before the
		/// parenthesis and a narrow no-break space before dB.
		/// </summary>
		private string GetLevelText(double? level, double? maskingLevel, string prefix = null)
		{
			if (level != null)
			{
				var text = $"{prefix ?? string.Empty}{level:F0}";
				if (maskingLevel != null)
					text += $"\u200a({maskingLevel:F0})";
				text += "\u202f" + Resources.dB;
				return text;
			}
			return string.Empty;
		}
		#endregion

		#region Event Handlers
		private void OnWordRecognitionDataSetCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Every action re-resolves the curves inside the already bound data set. Rebinding the
			// set itself happens through the session handler.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Move:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					UpdateWr();
					break;
			}
		}

		private void OnCurrentSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Move:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					UpdateData();
					break;
			}
		}

		private void OnNormCurveSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only the calculator is updated here; SrtText is not raised, so the display catches
			// up on the next UpdateSrt.
			if (args.PropertyName == nameof(SpeechNormCurveSettings.SelectedCurve))
			{
				if (sender is SpeechNormCurveSettings settings)
				{
					m_srtCalculator.NormCurve = settings.SelectedCurve?.Curves?.FirstOrDefault();
				}
			}
		}

		private void OnWordRecognitionSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(WordRecognitionSettings.WrCalcualtionMethod))
			{
				if (sender is WordRecognitionSettings settings)
				{
					m_wrCalculator.WrCalcualtionMethod = settings.WrCalcualtionMethod;
					m_aidedWrCalculator.WrCalcualtionMethod = settings.WrCalcualtionMethod;
				}
			}
		}

		/// <summary>
		/// The settings' SRT scoring choice as the calculator's method: the norm curve, or else the
		/// last scored level.
		/// </summary>
		private static SrtCalculationMethod ToSrtCalculationMethod(SrtCalcualtionMethod method) =>
			method == SrtCalcualtionMethod.Norm ? SrtCalculationMethod.NormCurve : SrtCalculationMethod.LastScored;

		/// <summary>
		/// Converts the settings enum through ToSrtCalculationMethod, exactly as the constructor
		/// does.
		/// </summary>
		private void OnSpeechRecognitionSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(SpeechRecognitionSettings.SrtCalcualtionMethod))
			{
				if (sender is SpeechRecognitionSettings settings)
				{
					m_srtCalculator.SrtCalculationMethod = ToSrtCalculationMethod(settings.SrtCalcualtionMethod);
				}
			}
		}

		private void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Every curve lookup takes AudioMode, so a mode switch needs a full refresh.
			if (args.PropertyName == nameof(BaseAudViewModel.CurrentAudioMode))
			{
				UpdateData();
			}
		}

		private void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Only Add and Replace rebind, and only when the first new item is an Aud session.
			// Move, Remove and Reset leave the current session bound.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					if (args.NewItems[0] is ISession session && session.ModuleId == ModuleId.Aud)
						UpdateDataSet(session);
					break;
				case NotifyCollectionChangedAction.Move:
					break;
				case NotifyCollectionChangedAction.Remove:
					break;
				case NotifyCollectionChangedAction.Replace:
					if (args.NewItems[0] is ISession session2 && session2.ModuleId == ModuleId.Aud)
						UpdateDataSet(session2);
					break;
				case NotifyCollectionChangedAction.Reset:
					break;
			}
		}

		private void OnShownTestsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			OnPropertyChanged(nameof(QuickSinText));
		}

		/// <summary>
		/// SRT is always recomputed. For WR and QuickSIN, the rebind methods return false when the
		/// set is unchanged, and in that case the plain update runs instead, so each value is
		/// computed exactly once per call.
		/// </summary>
		private void UpdateData()
		{
			UpdateSrt();

			if (!UpdateWrDataSet())
				UpdateWr();

			if (!UpdateQuickSinDataset())
				UpdateQuickSin();
		}
		#endregion

		#region Fields
		private readonly Earside m_earside;
		private ISession m_currentSession;
		/// <summary>
		/// Null until OutputViewModel is set. UpdateSrt and UpdateWr do nothing with curves while
		/// it is null.
		/// </summary>
		private OutputsViewModel m_outputsViewModel;
		private readonly BaseAudViewModel m_audViewModel;
		private readonly SrtCalculator m_srtCalculator;
		private readonly WrCalculator m_wrCalculator;
		private readonly WrCalculator m_aidedWrCalculator;
		private WordRecognitionDataSet m_wordRecognitionDataSet;
		private SpeechCurveData m_mclData;
		private SpeechCurveData m_uclData;
		/// <summary>
		/// These hold the values shown through Mcl and Ucl, derived by UpdateMcl and UpdateUcl from
		/// the first curve item.
		/// </summary>
		private double? m_mcl;
		private double? m_ucl;
		private QuickSinDataSet m_quickSinDataSet;
		private double? m_quickSinAvgSNRLoss;
		#endregion

		public double? Mcl
		{
			get => m_mcl;
			set
			{
				// MclText is raised only when SetProperty reports that the stored value changed.
				if (SetProperty(value, ref m_mcl))
				{
					OnPropertyChanged(nameof(MclText));
				}
			}
		}

		public double? Ucl
		{
			get => m_ucl;
			set
			{
				if (SetProperty(value, ref m_ucl))
				{
					OnPropertyChanged(nameof(UclText));
				}
			}
		}

		public OutputsViewModel OutputViewModel
		{
			get => m_outputsViewModel;
			set
			{
				// Assigning the same reference is ignored. Otherwise the subscription moves and
				// everything is refreshed, because the transducer selection drives curve lookup.
				if (value == m_outputsViewModel)
					return;

				if (m_outputsViewModel != null)
					m_outputsViewModel.PropertyChanged -= OnOutputsViewModelPropertyChanged;
				m_outputsViewModel = value;
				if (m_outputsViewModel != null)
					m_outputsViewModel.PropertyChanged += OnOutputsViewModelPropertyChanged;

				UpdateData();
				OnPropertyChanged(nameof(OutputViewModel));
			}
		}

		private void OnOutputsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Other property changes on the outputs view model do not affect curve lookup and are
			// ignored.
			if (args.PropertyName == nameof(OutputsViewModel.SelectedOutputViewModel))
			{
				UpdateData();
			}
		}

		public SrtCalculator SrtCalculator => m_srtCalculator;
		public WrCalculator WrCalculator => m_wrCalculator;
		public WrCalculator AidedWrCalculator => m_aidedWrCalculator;

		public double? QuickSinAvgSNRLoss
		{
			get => m_quickSinAvgSNRLoss;
			// This setter does not raise QuickSinText; UpdateQuickSin does that after setting the
			// value.
			set => SetProperty(value, ref m_quickSinAvgSNRLoss);
		}
	}
}
