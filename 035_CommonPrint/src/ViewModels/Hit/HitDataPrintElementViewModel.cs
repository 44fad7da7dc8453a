/*
 * Builds the printable view of hearing-in-noise results for one or both ears, filling shared
 * observable collections with audiogram threshold and UCL curves, measured hit curves and per-ear
 * target curves. Assigning Sessions picks the audiometry session and the left and right hit
 * sessions. Load fetches the settings, and UpdateCurves rebuilds everything for the ears in
 * m_earside, but only once Content and HitSettings are set. The target calculator is built from
 * the fitting prescription for the current TestId. Assigning a new one refreshes both target
 * collections through the class's own PropertyChanged handler.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.Common;
using Common.Data.Rem.Mpo;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.Print.ViewModels.Hit
{
  /// <summary>
  /// Opt-in JSON means only the members marked JsonProperty (HitCurveType, ShowMpo, TestId,
  /// UseShowMpo) are written; sessions, settings and curves come back through Sessions and Load.
  /// </summary>
  [Serializable]
  [JsonObject(MemberSerialization.OptIn)]
  public abstract class HitDataPrintElementViewModel : PrintElementEarsideViewModel, IHitDataViewModel, INotifyPropertyChanged
  {
    /// <summary>
    /// Session whose ModuleId is Aud, picked in the Sessions setter; its Audiometry data set feeds
    /// the audiogram curves and the target calculator.
    /// </summary>
    protected ISession m_audSession;
    /// <summary>
    /// UpdateAudiometryCurves removes only entries matching one threshold type and the shown ears,
    /// so other curves stay.
    /// </summary>
    protected readonly ObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();
    /// <summary>
    /// Reset at the start of every UpdateCurves pass, then asked for a color keyed on a curve's
    /// creation time when a hit curve has none.
    /// </summary>
    protected readonly ColorPool m_colorPool = new ColorPool(1);
    protected ObservableCollection<LegendItemViewModel> m_legendLines;
    /// <summary>
    /// One converting collection per ear, index 0 left and 1 right, turning each configured target
    /// input level into a target curve; the source collection starts null and is attached in
    /// UpdateCurves.
    /// </summary>
    protected readonly ConverterObservableCollection<int, ITargetCurveViewModel>[] m_targets = new ConverterObservableCollection<int, ITargetCurveViewModel>[2];
    protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;
    /// <summary>
    /// Cleared and refilled on every UpdateCurves pass.
    /// </summary>
    protected readonly ObservableCollection<IHitCurveViewModel> m_visibleHitCurves = new ObservableCollection<IHitCurveViewModel>();
    protected ITargetCalculator m_targetCalculator;
    protected TestId m_testId;
    /// <summary>
    /// Kept equal to CurveType by the HitCurveType setter and UpdateHitCurveType.
    /// </summary>
    protected HitCurveType m_hitCurveType = HitCurveType.Output;
    /// <summary>
    /// Hit sessions by ear, index 0 left and 1 right, matching m_targets.
    /// </summary>
    protected ISession[] m_hitSession = new ISession[2];
    private bool m_showMpo;
    /// <summary>
    /// True only while the curve type is Output, which is when the MPO option is offered.
    /// </summary>
    private bool m_useShowMpo;

    [CloneIgnore]
    protected abstract bool IsGainCurveType { get; }

    protected abstract Control CreateSettingsView();

    protected virtual int DefaultLevelRange { get; } = 120;

    /// <summary>
    /// UpdateCurves writes this into the graph's StartY on every pass.
    /// </summary>
    protected virtual int DefaultLevelStart { get; } = 20;

    public HitDataPrintElementViewModel()
    {
      GroupId = PrintElementGroupId.Hit;
      m_testId = TestId.HearingInNoise;
      m_earside = Earside.Left;
      // The converter reads CurveType when a level is converted, not now, so a curve type change
      // applies on the next Update.
      m_targets[0] = new ConverterObservableCollection<int, ITargetCurveViewModel>((IObservableCollection<int>)null, (Func<int, ITargetCurveViewModel>)(inputLevel => (ITargetCurveViewModel)this.CreateTargetCurveViewModel(this.CurveType.FittingCurveType(), Earside.Left, inputLevel)), false);
      m_targets[1] = new ConverterObservableCollection<int, ITargetCurveViewModel>((IObservableCollection<int>)null, (Func<int, ITargetCurveViewModel>)(inputLevel => (ITargetCurveViewModel)this.CreateTargetCurveViewModel(this.CurveType.FittingCurveType(), Earside.Right, inputLevel)), false);
      // Combines both ears' target collections into one observable list.
      m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>((IList<IObservableCollection<ITargetCurveViewModel>>)new List<IObservableCollection<ITargetCurveViewModel>>()
      {
        (IObservableCollection<ITargetCurveViewModel>) this.m_targets[0],
        (IObservableCollection<ITargetCurveViewModel>) this.m_targets[1]
      }, false);
      // CurveType and m_hitCurveType both start as Output, so this sets UseShowMpo to true and
      // raises CurveType, while the HitCurveType setter returns early.
      this.UpdateCurveTypes();
      // Subscribed after the initial update; the handler reacts only to TargetCalculator changes.
      this.PropertyChanged += new PropertyChangedEventHandler(this.OnHitPrintElementViewModelPropertyChanged);
    }

    /// <summary>
    /// Null when there is no audiometry session or its first Audiometry data set is not an
    /// AudiometryDataSet.
    /// </summary>
    public AudiometryDataSet AudDataSet => (this.m_audSession?.FirstOrDefault<IDataSet>((Func<IDataSet, bool>) (n => n.TestId == TestId.Audiometry)) as AudiometryDataSet);

    /// <summary>Gets the audiometry curve view models.</summary>
    public IObservableCollection<AudiogramCurveViewModel> Audiograms => (IObservableCollection<AudiogramCurveViewModel>) this.m_audiogramCurveViewModels;

    [JsonIgnore]
    [CloneIgnore]
    public Config.TestSettings.Aud.AudSettings AudSettings { get; protected set; }

    [JsonIgnore]
    [CloneIgnore]
    public Config.TestSettings.Rem.Fitting.FittingSettings FittingSettings { get; protected set; }

    [JsonIgnore]
    [CloneIgnore]
    public Config.TestSettings.Hit.Common.GeneralHitSettings GeneralHitSettings => this.HitSettings?.GeneralHitSettings;

    [JsonProperty]
    public HitCurveType HitCurveType
    {
      get => this.m_hitCurveType;
      set
      {
        // An unchanged value returns early, so nothing is rebuilt or announced.
        if (value == this.m_hitCurveType)
          return;
        this.m_hitCurveType = value;
        this.CurveType = this.m_hitCurveType;
        // Switching to Gain also clears ShowMpo, whose setter rebuilds the curves once more if it
        // was on.
        this.UseShowMpo = this.CurveType == HitCurveType.Output;
        if (!this.UseShowMpo)
          this.ShowMpo = false;
        // The rebuilt curves already use the new CurveType; the loop below sets it again on each
        // HitCurveViewModel in the list.
        this.UpdateCurves();
        foreach (IHitCurveViewModel visibleHitCurve in (IEnumerable<IHitCurveViewModel>) this.VisibleHitCurves)
        {
          if (visibleHitCurve is HitCurveViewModel hitCurveViewModel)
            hitCurveViewModel.CurveType = this.m_hitCurveType;
        }
        this.OnPropertyChanged("HitCurveType");
      }
    }

    /// <summary>Gets the Hit graph view model.</summary>
    [CloneIgnore]
    public HitGraphViewModel HitGraphViewModel { get; protected set; }

    [JsonIgnore]
    [CloneIgnore]
    public Config.TestSettings.Hit.HitSettings HitSettings { get; protected set; }

    public IObservableCollection<IHitCurveViewModel> LiveHitCurves => (IObservableCollection<IHitCurveViewModel>) null;

    /// <summary>Gets or sets the session list.</summary>
    [CloneIgnore]
    public override IList<ISession> Sessions
    {
      get => base.Sessions;
      set
      {
        // A null list keeps the previously chosen sessions; UpdateCurves runs either way.
        base.Sessions = value;
        if (this.Sessions != null)
        {
          // FirstOrDefault takes the first match, so with several Aud sessions only the first is
          // used.
          this.m_audSession = this.Sessions.FirstOrDefault<ISession>((Func<ISession, bool>) (n => n.ModuleId == ModuleId.Aud));
          this.m_hitSession[0] = this.Sessions.FirstOrDefault<ISession>((Func<ISession, bool>) (n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Left));
          this.m_hitSession[1] = this.Sessions.FirstOrDefault<ISession>((Func<ISession, bool>) (n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Right));
        }
        this.UpdateCurves();
      }
    }

    [JsonProperty]
    public bool ShowMpo
    {
      get => this.m_showMpo;
      set
      {
        // SetProperty returns false for an unchanged value, so curves are rebuilt only on a real
        // change.
        if (!this.SetProperty<bool>(value, ref this.m_showMpo, nameof (ShowMpo)))
          return;
        this.UpdateCurves();
      }
    }

    public ITargetCalculator TargetCalculator
    {
      get => this.m_targetCalculator;
      // A change raises TargetCalculator, which the handler registered in the constructor turns
      // into an Update of both target collections.
      protected set => this.SetProperty<ITargetCalculator>(value, ref this.m_targetCalculator, "TargetCalculator");
    }

    [JsonProperty]
    public TestId TestId
    {
      get => this.m_testId;
      set
      {
        // A different test id can select a different prescription, so UpdateTestId rebuilds the
        // calculator and curves before the change is announced.
        if (value == this.m_testId)
          return;
        this.m_testId = value;
        this.UpdateTestId();
        this.OnPropertyChanged("TestId");
      }
    }

    public ICommand ToggleCurveTypeCommand { get; }

    [JsonProperty]
    public bool UseShowMpo
    {
      get => this.m_useShowMpo;
      set => this.SetProperty<bool>(value, ref this.m_useShowMpo, "UseShowMpo");
    }

    /// <summary>Gets the Hit curve view models.</summary>
    public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => (IObservableCollection<IHitCurveViewModel>) this.m_visibleHitCurves;

    /// <summary>
    /// This class assigns HitSettings here, and UpdateCurves and OnEarsideChanged return early
    /// while it is null. Always returns true.
    /// </summary>
    public override bool Load(bool printing)
    {
      base.Load(printing);
      this.HitSettings = PrintElementViewModel.SettingsManager.GetSetting<Config.TestSettings.Hit.HitSettings>();
      this.AudSettings = PrintElementViewModel.SettingsManager.GetSetting<Config.TestSettings.Aud.AudSettings>();
      this.FittingSettings = PrintElementViewModel.SettingsManager.GetSetting<Config.TestSettings.Rem.Fitting.FittingSettings>();
      this.UpdateTableView();
      this.UpdateCurves();
      // The settings view is made only for on-screen use, and only once.
      if (!printing && this.SettingsView == null)
        this.SettingsView = (Control) this.CreateSettingsView();
      this.UpdateCurveTypes();
      return true;
    }

    public void ToggleCurveType()
    {
    }

    protected override void CloneTo(PrintElementViewModel clone)
    {
      base.CloneTo(clone);
      // Clones of other types get only the base copy.
      if (!(clone is HitDataPrintElementViewModel destination))
        return;
      // The destination's TestId setter runs UpdateTestId when the value differs.
      destination.TestId = this.TestId;
      destination.Audiograms.AddRange((IEnumerable<AudiogramCurveViewModel>) this.m_audiogramCurveViewModels);
      destination.VisibleHitCurves.AddRange((IEnumerable<IHitCurveViewModel>) this.m_visibleHitCurves);
      if (this.LiveHitCurves != null)
        destination.LiveHitCurves.AddRange((IEnumerable<IHitCurveViewModel>) this.LiveHitCurves);
      // Assigns CurveType directly, so the destination's HitCurveType setter with its MPO and
      // rebuild steps does not run here.
      destination.CurveType = this.m_hitCurveType;
      // Cleared first so the destination's default Output and Gain entries are not duplicated.
      destination.CurveTypes.Clear();
      destination.CurveTypes.AddRange((IEnumerable<HitCurveType>) this.CurveTypes);
    }

    protected HitCurveViewModel CreateHitCurveViewModel(
      TestId testId,
      BaseHitCurveData curveData,
      Earside earside)
    {
      // Probe-mic curves take the default MPO curve type from the fitting settings instead of
      // CurveType, and always get the level-90 MPO color.
      if (testId == TestId.HitProbeMic)
      {
        HitCurveViewModel viewmodel = new HitCurveViewModel(curveData as HitProbeCurveData, this.HitSettings.HitFittingSettings.DefaultMpoCurveType, earside, this.HitSettings.GeneralHitSettings.Interpolate, this.GeneralHitSettings.SmoothIndex);
        viewmodel.Color = new Color?(MpoCurveData.GetMpoColor(90.0));
        return viewmodel;
      }
      // The as cast gives null for curve data that is not HitProbeCurveData.
      HitCurveViewModel hitCurveViewModel = new HitCurveViewModel(curveData as HitProbeCurveData, this.CurveType, earside, this.GeneralHitSettings.Interpolate, this.GeneralHitSettings.SmoothIndex);
      // A color already set on the view model is kept; otherwise the pool chooses one by creation
      // time.
      if (!hitCurveViewModel.Color.HasValue)
        hitCurveViewModel.Color = new Color?(this.m_colorPool.GetColor(curveData.CreateTime));
      return hitCurveViewModel;
    }

    protected IList<IHitCurveViewModel> CreateMpoCurves(Earside earside)
    {
      IList<IHitCurveViewModel> mpoCurves = (IList<IHitCurveViewModel>) null;
      // For both ears, recurse on index 0 then 1 and concatenate; the result stays null, not
      // empty, when neither ear yields a curve.
      if (earside.IsDualSide())
      {
        for (int i = 0; i < 2; ++i)
        {
          IList<IHitCurveViewModel> hitCurveViewModelList = this.CreateMpoCurves(EarsideExtensions.ToEarside(i));
          if (hitCurveViewModelList != null)
          {
            if (mpoCurves == null)
              mpoCurves = (IList<IHitCurveViewModel>) new List<IHitCurveViewModel>();
            mpoCurves.AddRange<IHitCurveViewModel>((IEnumerable<IHitCurveViewModel>) hitCurveViewModelList);
          }
        }
        return mpoCurves;
      }
      // Single ear: at most one MPO curve, colored as for level 90.
      IHitCurveViewModel viewModel = this.CreateMPOCurveViewModel(FittingCurveType.MPO, earside);
      if (viewModel != null)
        viewModel.Color = new Color?(MpoCurveData.GetMpoColor(90.0));
      if (viewModel != null)
      {
        if (mpoCurves == null)
          mpoCurves = (IList<IHitCurveViewModel>) new List<IHitCurveViewModel>();
        mpoCurves.Add(viewModel);
      }
      return mpoCurves;
    }

    protected IHitCurveViewModel CreateMPOCurveViewModel(
      FittingCurveType curveType,
      Earside earside)
    {
      TargetCurveViewModel curveViewModel = new TargetCurveViewModel(curveType, this.m_targetCalculator, 0, earside, false, false);
      // Returns null when the calculator could not compute the curve.
      if (!curveViewModel.IsCalculated)
        return (IHitCurveViewModel) null;
      // Zip pairs each frequency with a level and stops at the shorter list; Convert.ToInt32
      // rounds ties to even, so 1000.0 gives 1000 and 1000.5 also gives 1000.
      HitProbeCurveData curveData = new HitProbeCurveData(curveViewModel.Frequencies.Zip<double, double, ProbePoint>((IEnumerable<double>) curveViewModel.Levels, (Func<double, double, ProbePoint>) ((f, l) => new ProbePoint(Convert.ToInt32(f), 0.0, l))).ToArray<ProbePoint>() ?? Array.Empty<ProbePoint>());
      // Marks the curve with input level 0, the level the target was calculated at.
      curveData.Conditions.Level = new double?(0.0);
      // Uses Console interpolation and no smoothing rather than the general hit settings; Comment
      // holds the curve type name.
      HitCurveViewModel hitCurveViewModel = new HitCurveViewModel(curveData, this.HitCurveType, earside, InterpolationMethod.Console, 0)
      {
        Comment = curveType.ToString()
      };
      return (IHitCurveViewModel) hitCurveViewModel;
    }

    protected TargetCurveViewModel CreateTargetCurveViewModel(
      FittingCurveType curveType,
      Earside earside,
      int inputLevel)
    {
      // The last flag is true only while HitCurveType is Output.
      return new TargetCurveViewModel(curveType, this.m_targetCalculator, inputLevel, earside, false, this.HitCurveType == HitCurveType.Output);
    }

    protected override void OnEarsideChanged()
    {
      if (this.Content == null || this.HitSettings == null)
        return;
      this.UpdateTableView();
      this.UpdateCurves();
    }

    protected void UpdateAudiometryCurves(
      AudiometryDataSet audiometryDataSet,
      Config.TestSettings.Aud.AudSettings audSettings,
      ThresholdType thresholdType,
      Earside showEarside = Earside.Both)
    {
      // Drops old curves first; for example UCL with showEarside Left removes only left UCL
      // curves.
      this.m_audiogramCurveViewModels.RemoveAll((Func<AudiogramCurveViewModel, bool>) (c => c.AudiometryCurveData.ThresholdType == thresholdType && showEarside.Includes(c.AudiometryCurveData.Earside)));
      AudiometryCurveData curveData = (AudiometryCurveData) null;
      for (int i = 0; i < 2; ++i)
      {
        if (showEarside.Includes(i))
        {
          Earside earside = i.ToEarside();
          // Cleared per ear so a curve from the previous ear is not added again.
          curveData = (AudiometryCurveData) null;
          // Target at input level 0 for the current curve type; a null calculator or result gives
          // null here.
          IList<FittingPoint> target = this.TargetCalculator?.CalculateTarget(earside, this.CurveType.FittingCurveType(), 0)?.Target;
          if (target != null && target.Count != 0)
          {
            curveData = new AudiometryCurveData()
            {
              ThresholdType = thresholdType,
              Earside = earside
            };
            // Gains become whole levels rounded away from zero: 12.5 gives 13, -12.5 gives -13,
            // 12.4 gives 12.
            foreach (FittingPoint point in target)
              curveData.Add(new AudiometryDataPoint()
              {
                Frequency = point.Frequency,
                Level = (double) (int) Math.Round(point.Gain, MidpointRounding.AwayFromZero),
                Status = AudStatus.Heard
              });
          }
          else if (thresholdType == ThresholdType.UCL)
            curveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(earside));
          if (curveData != null)
            this.m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, audSettings));
        }
      }
    }

    protected virtual void UpdateCurves()
    {
      if (this.Content == null || this.HitSettings == null)
        return;
      if (this.HitGraphViewModel != null)
        this.HitGraphViewModel.StartY = (double) this.DefaultLevelStart;
      // The calculator is created once, when none exists and the audiometry data holds at least
      // one curve.
      if (this.m_audSession?.FirstOrDefault<IDataSet>((Func<IDataSet, bool>) (n => n.TestId == TestId.Audiometry)) is AudiometryDataSet audDataSet && this.m_targetCalculator == null && audDataSet.FirstOrDefault<AudiometryCurveData>() != null)
        this.UpdateTargetCalculators();
      if (this.m_audSession?.FirstOrDefault<IDataSet>((Func<IDataSet, bool>) (n => n.TestId == TestId.Audiometry)) is AudiometryDataSet audiometryDataSet)
      {
        // Passing m_earside limits the replacement to the ears being shown.
        this.UpdateAudiometryCurves(audiometryDataSet, this.AudSettings, ThresholdType.Threshold, this.m_earside);
        this.UpdateAudiometryCurves(audiometryDataSet, this.AudSettings, ThresholdType.UCL, this.m_earside);
      }
      // With the pool reset, colors are handed out afresh on every rebuild.
      this.m_visibleHitCurves.Clear();
      this.m_colorPool.Reset();
      for (int index = 0; index < 2; ++index)
      {
        if (this.m_earside.Includes(index))
        {
          // Refreshes this ear's target collection, then points it at the configured target
          // levels.
          this.m_targets[index].Update();
          int key = index;
          Earside earside = key.ToEarside();
          this.m_targets[key].BaseCollection = this.HitSettings?.HitFittingSettings?.TargetLevels;
          // Each element of the ear's HearingInNoise data set is cast to BaseHitCurveData by the
          // foreach.
          if (this.m_hitSession[key]?.FirstOrDefault<IDataSet>((Func<IDataSet, bool>) (n => n.TestId == TestId.HearingInNoise)) is IEnumerable curves)
          {
            foreach (BaseHitCurveData curveData in curves)
              this.m_visibleHitCurves.Add((IHitCurveViewModel) this.CreateHitCurveViewModel(TestId.HearingInNoise, curveData, earside));
          }
        }
      }
      this.UpdateTableView();
    }

    protected virtual void UpdateCurveTypes()
    {
      this.UpdateHitCurveType();
      // CurveType is a plain auto-property, so its change is announced here by hand.
      this.OnPropertyChanged("CurveType");
    }

    protected virtual void UpdateMpoCurves(Earside earside)
    {
      // Does nothing unless ShowMpo is on; MPO curves are appended to whatever is already visible.
      if (!this.ShowMpo)
        return;
      IList<IHitCurveViewModel> mpoCurves = this.CreateMpoCurves(earside);
      if (mpoCurves == null)
        return;
      this.m_visibleHitCurves.AddRange<IHitCurveViewModel>((IEnumerable<IHitCurveViewModel>) mpoCurves);
    }

    /// <summary>
    /// Hook for derived classes; the base does nothing.
    /// </summary>
    protected virtual void UpdateTableView()
    {
    }

    protected void UpdateTargetCalculators()
    {
      if (this.Content == null || this.HitSettings == null)
        return;
      for (int index = 0; index < 2; ++index)
      {
        if (this.Content != null && this.HitSettings != null)
        {
          // Each pass builds a calculator from the prescription type for the current TestId and
          // assigns it, so the last pass's calculator is the one kept.
          ITargetCalculator targetCalculator = TargetCalculatorManager.CreateTargetCalculator(this.FittingSettings.GetPrescriptionType(this.TestId));
          if (targetCalculator != null)
          {
            targetCalculator.Settings = (ISettings) this.FittingSettings;
            // DataSet may be null when no audiometry session is present.
            targetCalculator.DataSet = (IDataSet) this.AudDataSet;
          }
          // A null calculator is assigned too, replacing any previous one.
          this.TargetCalculator = targetCalculator;
        }
      }
    }

    private void OnHitPrintElementViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (!(args.PropertyName == "TargetCalculator"))
        return;
      // Recalculates both ears' target curves against the new calculator.
      this.m_targets[0].Update();
      this.m_targets[1].Update();
    }

    private void UpdateHitCurveType()
    {
      this.UseShowMpo = this.CurveType == HitCurveType.Output;
      // Same MPO rule as the HitCurveType setter.
      if (!this.UseShowMpo)
        this.ShowMpo = false;
      // Pushes CurveType into HitCurveType, whose setter returns early when they already match.
      this.HitCurveType = this.CurveType;
    }

    private void UpdateTestId()
    {
      // Order matters: curve types first, then the calculator for the new prescription, then
      // curves that use it.
      this.UpdateCurveTypes();
      this.UpdateTargetCalculators();
      this.UpdateCurves();
    }

    /// <summary>
    /// Offered curve types; CloneTo replaces the list on a clone.
    /// </summary>
    public IList<HitCurveType> CurveTypes { get; set; } = (IList<HitCurveType>) new List<HitCurveType>()
    {
      HitCurveType.Output,
      HitCurveType.Gain
    };

    /// <summary>
    /// Raises no notification itself; the HitCurveType setter and CloneTo assign it.
    /// </summary>
    public HitCurveType CurveType { get; set; } = HitCurveType.Output;
  }
}
