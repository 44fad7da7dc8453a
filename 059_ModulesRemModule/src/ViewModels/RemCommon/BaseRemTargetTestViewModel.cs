/*
 * Builds and maintains the target curves for REM tests. For each ear, a converter collection turns
 * the sorted target levels into delayed target-curve view-models. These are merged with the
 * current-level targets and the KEMAR curves into one collection, which the graphs, the data table
 * and Targets read. Target levels are reloaded from the test settings in Construct,
 * CreateGraphViewModels, Activate and the TestSettings setter. Activate subscribes to the main REM
 * view-model's property and target-update events and Deactivate unsubscribes; those events drive
 * target, audiogram and speech-banana refreshes. Stopping an auto test can step to the next target
 * level and restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Common.Config.TestSettings.Rem;
using Common.Data.Aud.Audiometry;
using Common.Data.Rem.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Icons;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Services;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.Views.ReXr.Sidepanels;
using System.Windows.Media;

namespace Modules.RemModule.ViewModels.RemCommon;

/// <summary>View-model for REM tests showing targets and using the TargetCalculator.</summary>
public abstract class BaseRemTargetTestViewModel : BaseRemTestViewModel, ITargetCalculatorControl
{
    #region private fields

    /// <summary>
    /// Sources in order: left targets, right targets, current-level targets, KEMAR curves. It is
    /// built once in the constructor, and Targets exposes it except in HL mode.
    /// </summary>
    protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;
    /// <summary>
    /// Indexed 0 and 1 by ear, matching EarsideExtensions.ToEarside and Earside.Index(). Each entry
    /// maps m_targetLevels to curve view-models for one ear.
    /// </summary>
    protected readonly ConverterObservableCollection<TargetLevel, ITargetCurveViewModel>[] m_targets = new ConverterObservableCollection<TargetLevel, ITargetCurveViewModel>[2];
    /// <summary>
    /// Holds either nothing or one left and one right curve at the current m_level;
    /// UpdateCurrentLevelTargets rebuilds it.
    /// </summary>
    protected readonly IObservableCollection<ITargetCurveViewModel> m_currentLevelTargets = new ObservableCollection<ITargetCurveViewModel>();
    /// <summary>
    /// Recreated on every CreateGraphViewModels call and shared by each RemGraphViewModel made
    /// during that call.
    /// </summary>
    protected SpeechBananaTransform m_speechBananaTransform;

    /// <summary>
    /// Becomes true once Activate has snapped Level to a target near 65 dB, so later activations
    /// keep the level the user chose.
    /// </summary>
    private bool m_targetLevelSet;
    private readonly SingleDispatcherOperation m_targetUpdater;
    /// <summary>
    /// The comparer i.Level - j.Level keeps levels ascending, e.g. 80, 50, 65 are held as 50, 65,
    /// 80; OnStopped relies on this order to step to the next level.
    /// </summary>
    protected SortedObservableCollection<TargetLevel> m_targetLevels =
        new(null,
            (i, j) => (i.Level - j.Level), true);

    #endregion

    #region constructor

    /// <summary>
    ///     The constructor.
    /// </summary>
    /// <param name="remViewModel">The main REM view-model.</param>
    /// <param name="testId">The REM test id.</param>
    public BaseRemTargetTestViewModel(BaseRemViewModel remViewModel, TestId testId) : base(remViewModel, testId)
    {
        // Keeps FittingSettings' client in step with the database's selected client.
        m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;
        // Runs UpdateTargetsEx at normal dispatcher priority whenever UpdateTargets requests it.
        m_targetUpdater = new SingleDispatcherOperation(UpdateTargetsEx, DispatcherPriority.Normal);
        // create targets
        for (int a = 0; a < 2; ++a)
        {
            var earside = EarsideExtensions.ToEarside(a);
            // The lambda reads FittingCurveType and TargetCalculator each time a level is
            // converted, so Update() picks up their current values; without overlay settings the
            // speech-o-gram offset defaults to 3.
            m_targets[a] = new ConverterObservableCollection<TargetLevel, ITargetCurveViewModel>(m_targetLevels,
                tl => new DelayedTargetCurveViewModel(FittingCurveType, TargetCalculator, tl.Level, earside)
                {
                    IsShown = tl.IsShown,
                    IsSpeechOGram = TestSettings?.SpeechOGramOverlaySettings?.ShowSpeechOGram ?? false,
                    DefaultSpeechOGramOffset = TestSettings?.SpeechOGramOverlaySettings?.DefaultSpeechOGramOffset ?? 3
                }, true);
        }
        m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(false, m_targets[0], m_targets[1], m_currentLevelTargets, m_kemarCurves);
    }

    #endregion

    #region properties

    protected string FittingPrescription => m_remViewModel.FittingSidePanelViewModel.FittingPrescription;

    /// <summary>
    /// Derived from the curve type and test id; None turns off target colours and current-level
    /// targets.
    /// </summary>
    protected virtual FittingCurveType FittingCurveType => CurveType.ToFittingCurveType(TestId);

    /// <summary>The target-calculator.</summary>
    public ITargetCalculator TargetCalculator => m_remViewModel.TargetCalculator;

    #endregion

    #region protected methods

    /// <summary>
    /// Guarded by m_isConstructed, so repeat calls do nothing. With settings but no
    /// TargetOverlaySettings, the existing level source is kept; with no settings it is cleared.
    /// </summary>
    protected override void Construct()
    {
        if (m_isConstructed) return;
        base.Construct();
        if (TestSettings != null)
        {
            if (TestSettings.TargetOverlaySettings != null)
                m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(TestSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l));
        }
        else
        {
            m_targetLevels.BaseObservableCollection = null;
        }
        // Has no effect while inactive, because UpdateTargets drops requests then.
        UpdateTargets();
    }

    public override int Level
    {
        get { return base.Level; }
        set
        {
            // After the base stores the level, live ReXr/LSM curves are recoloured to the target
            // colour of the new level.
            base.Level = value;
            if (IsRunning && GeneralRemSettings.UseTargetColors && FittingCurveType != FittingCurveType.None)
            {
                foreach (var curveVm in LiveRemCurves)
                    SetCurveColorByTarget(curveVm);
            }
        }
    }

    /// <summary>
    /// Null means no target-based colour applies, so the base colouring stays.
    /// </summary>
    protected override Color? GetCurveColor(IRemCurveViewModel curveVm)
            => CanSetCurveColorByTarget(curveVm) ? GetColorByTarget(curveVm?.BaseRemCurveData) : null;

    protected void SetCurveColorByTarget(IRemCurveViewModel curveVm)
    {
        if (CanSetCurveColorByTarget(curveVm))
            curveVm.Color = GetColorByTarget(curveVm?.BaseRemCurveData);
    }

    /// <summary>
    /// Applies only to ReXr and LSM curves, and only when UseTargetColors is on and a fitting curve
    /// type is set.
    /// </summary>
    protected virtual bool CanSetCurveColorByTarget(IRemCurveViewModel curveVm)
        => GeneralRemSettings.UseTargetColors && FittingCurveType != FittingCurveType.None &&
            (curveVm is ReXrCurveViewModel || curveVm is LsmCurveViewModel);

    private Color? GetColorByTarget(BaseRemCurveData curveData)
    {
        if (FittingCurveType == FittingCurveType.None)
            return null;

        // With the level disabled or in percent, the colour follows each curve's recorded signal
        // level, e.g. a curve recorded at 65 gets the 65 target colour; otherwise every curve
        // takes the current Level's colour.
        if (!IsLevelEnabled || LevelStatus.IsPercent())
        {
            var level = curveData?.Conditions?.SignalLevel;
            return level == null ? null : TargetCurveViewModel.GetColor(level.Value);
        }
        else
            return TargetCurveViewModel.GetColor(Level);
    }

    /// <summary>Create the graph view-models.</summary>
    protected override void CreateGraphViewModels()
    {
        // reset target levels in case settings changed
        if (TestSettings?.TargetOverlaySettings != null)
            m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(TestSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l));
        // Must exist before base.CreateGraphViewModels, because CreateRemGraphViewModel hands it
        // to each new graph.
        m_speechBananaTransform = new SpeechBananaTransform();
        // Assigns the database's selected client only when FittingSettings has none yet.
        if (FittingSettings?.GetClient() == null)
            FittingSettings?.SetClient(m_moduleController.Database.SelectedClient);
        base.CreateGraphViewModels();
    }

    protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
    {
        var graphVm = base.CreateRemGraphViewModel(earside);
        // Only RemGraphViewModel instances receive the speech-banana transform; other graph types
        // are returned unchanged.
        if (graphVm is RemGraphViewModel remGraphVm)
            remGraphVm.SpeechBananaTransform = m_speechBananaTransform;
        return graphVm;
    }

    private void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == "SelectedClient")
            FittingSettings?.SetClient(m_moduleController.Database.SelectedClient);
    }

    private void OnRemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            // A new calculator means both ears' targets, the current-level targets and the
            // audiograms are recomputed. The graphs are then scrolled to fit the highest target,
            // and the change is re-raised to bindings.
            case "TargetCalculator":
                {
                    m_targets[Earside.Left.Index()].Update();
                    m_targets[Earside.Right.Index()].Update();
                    UpdateCurrentLevelTargets();
                    UpdateAudiometryCurves(Earside.Left);
                    UpdateAudiometryCurves(Earside.Right);
                    EnsureMaxTargetVisibility();
                    OnPropertyChanged("TargetCalculator");
                    break;
                }

            case "FittingPrescriptionType":
                {
                    UpdateSpeechBanana();
                    return;
                }
        }
    }

    private void OnTargetCalculatorTargetsUpdated(IList<FittingCurveType> changedTargets)
    {
        // Only audiogram target changes matter here; both ears' audiometry curves are redrawn
        // then, and other target types are ignored.
        if (changedTargets.Contains(FittingCurveType.AudiogramLeft)
            || changedTargets.Contains(FittingCurveType.AudiogramRight))
            UpdateAudiometryCurves(Earside.Both);
    }

    /// <summary>
    /// True in this class, so Activate refreshes the calculator and CreateSidePanels adds the
    /// fitting and overlay panels.
    /// </summary>
    public override bool TargetsSupported => true;

    public override void Activate(bool loadDefaults = true)
    {
        base.Activate(loadDefaults);
        if (TargetsSupported)
            m_remViewModel.UpdateTargetCalculator();
        // Removing before adding keeps repeated Activate calls from attaching the handler twice.
        m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
        m_remViewModel.PropertyChanged += OnRemViewModelPropertyChanged;
        m_remViewModel.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
        m_remViewModel.TargetsUpdated += OnTargetCalculatorTargetsUpdated;

        // Reloads levels only when there is no source, e.g. after settings were cleared earlier.
        if (TestSettings?.TargetOverlaySettings != null && m_targetLevels.BaseObservableCollection == null)
            m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(TestSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l));

        if (!m_targetLevelSet)
        {
            // Set the input level to the calculated target level closest to 65 dB SPL.
            if (m_targets[Earside.Index()].Where(t => t != null && t.IsCalculated).Any(t => Math.Abs(65 - t.InputLevel) <= 10))
            {
                // Picks the target whose input level is closest to 65. Calculated targets at 58
                // and 80 give 58, since 7 is within 10 dB; targets at 50 and 80 are both 15 away,
                // so Level stays unchanged.
                Level = m_targets[Earside.Index()].OrderBy(t => Math.Abs(65 - t.InputLevel)).First().InputLevel;
                m_targetLevelSet = true;
            }
        }
        // Undoes the suppression that Deactivate applies on reset.
        foreach (var target in m_mergedTargets)
            if (target != null) target.IsSuppressed = false;
        OnPropertyChanged("TargetCalculator");
        OnPropertyChanged("CanUseClientReur");
    }

    public override void Deactivate(bool resetTest)
    {
        // Unsubscribes first, so no calculator events reach a test that is shutting down.
        m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;
        m_remViewModel.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
        base.Deactivate(resetTest);
        // m_speechBananaTransform is assigned in CreateGraphViewModels, so that must have run
        // before deactivation.
        m_speechBananaTransform.AudiometryDataSet = null;
        if (resetTest)
        {
            foreach (var target in m_mergedTargets)
                if (target != null) target.IsSuppressed = true;
        }
    }

    public override RemTestSettings TestSettings
    {
        get
        {
            return base.TestSettings;
        }
        set
        {
            // Assigning the same instance again does nothing.
            if (m_testSettings == value)
                return;
            base.TestSettings = value;
            // The first assignment triggers full construction; later assignments only reload the
            // target levels.
            if (!m_isConstructed)
            {
                Construct();
            }
            else
            {
                if (m_testSettings != null)
                {
                    if (m_testSettings.TargetOverlaySettings != null)
                        m_targetLevels.BaseObservableCollection = new ConverterObservableCollection<int, TargetLevel>(m_testSettings.TargetOverlaySettings.TargetLevels, l => new TargetLevel(l));
                }
                else
                {
                    m_targetLevels.BaseObservableCollection = null;
                }
            }
        }
    }

    /// <summary>
    /// Scrolls each graph up so the highest target, capped at 160, fits. E.g. max 112 with StartY
    /// 20 and RangeY 80 gives a top of 100 and an overflow of 12, which rounds to 12 - 2 + 10 = 20,
    /// so StartY becomes 40.
    /// </summary>
    protected void EnsureMaxTargetVisibility()
    {
        if (Targets == null) return;
        // Null when there are no targets or every target has null Levels; the graphs are then left
        // alone.
        double? max = Targets.Any() ? Targets.Max(t => t.Levels?.Max(l => l)) : null;
        if (max == null) return;
        max = Math.Min(160, max.Value);
        foreach (var remGraphVm in m_remGraphViewModel)
        {
            double overflow = max.Value - (remGraphVm.StartY + remGraphVm.RangeY);
            if (overflow > 0)
                remGraphVm.StartY = remGraphVm.StartY + (int)(overflow - (overflow % 10) + 10);
        }
    }

    protected override void CreateSidePanels()
    {
        // Re-runs itself synchronously on the view's UI thread when called from another thread.
        if (!View.Dispatcher.CheckAccess())
        {
            View.Dispatcher.Invoke(DispatcherPriority.Send, new Action(CreateSidePanels));
            return;
        }
        // The Controls panel is added once and stays first.
        if (m_sidePanels.Count == 0)
        {
            m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(),
                new Controls(this)));
        }
        // The fitting and overlay panels are removed and re-added after Controls only when targets
        // are supported; the previously active panel is restored if it is still present, otherwise
        // the first panel is used.
        var oldSidePanel = ActiveSidePanel;
        m_sidePanels.Remove(m_remViewModel.FittingSidePanelViewModel);
        m_sidePanels.Remove(m_remViewModel.OverlaySidePanelViewModel);

        if (TargetsSupported)
        {
            m_sidePanels.Add(m_remViewModel.FittingSidePanelViewModel);
            m_sidePanels.Add(m_remViewModel.OverlaySidePanelViewModel);
        }

        ActiveSidePanel = oldSidePanel != null && m_sidePanels.Contains(oldSidePanel) ? oldSidePanel : m_sidePanels.FirstOrDefault();
    }

    /// <summary>
    /// True only when both ears have a REUR.
    /// </summary>
    public bool CanUseClientReur => RemViewModel.HaveReur(Earside.Both);

    public override void Update(bool all = false)
    {
        base.Update(all);
        // Only a full update rebuilds the target curves.
        if (all)
            UpdateTargets();
    }

    protected virtual bool UseInlineSpeakerCalibration => GeneralRemSettings?.FFSpeakerSettings?.UseInlineSpeakerCalibration ?? false;

    protected override bool PreStart(Earside earside)
    {
        if (RequireReur)
        {
            // Index 0 is left and 1 is right; each ear being started needs a stored REUR,
            // otherwise a warning is shown and the start is refused.
            if ((earside.Includes(Earside.Left) && m_reurCurve[0] == null)
                || (earside.Includes(Earside.Right) && m_reurCurve[1] == null))
            {
                SuiteProps.WarningMessageBox(Resources.Start_Please_recored_a_REUR_first);
                return false;
            }
        }
        // Set before base.PreStart, so the measurement starts with the current speaker setting.
        RemCore.UseInlineSpeakerCalibration = UseInlineSpeakerCalibration;
        return base.PreStart(earside);
    }

    protected override void OnStarted(bool autoStop) => base.OnStarted(autoStop);

    /// <summary>
    /// Live curves are cleared first. Each enabled ear that can save is stored, visible curves are
    /// unhighlighted, and then auto-test stepping runs.
    /// </summary>
    protected override void OnStopped(bool saveData)
    {
        ClearLiveCurves();
        if (saveData)
        {
            for (int a = 0; a < 2; ++a)
            {
                var earside = EarsideExtensions.ToEarside(a);
                if (IsEarsideEnabled(earside) && CanSave(earside))
                {
                    if (Save(earside))
                        UpdateVisibleCurves(earside);
                }
            }
        }
        foreach (var curveVm in VisibleRemCurves)
            curveVm.IsHighlighted = false;
        // Auto-test steps through the sorted levels. With 50, 65, 80 and the test at 50 it moves
        // to 65 and restarts; at 80 it stops. A level missing from the list makes SkipWhile pass
        // every entry, which yields null and stops the test.
        if (m_autoTestLevel != null && m_autoTestLevel < m_targetLevels.Last().Level)
        {
            m_autoTestLevel = m_targetLevels.SkipWhile(l => l.Level != m_autoTestLevel).Skip(1).FirstOrDefault()?.Level;
            if (m_autoTestLevel != null)
            {
                Level = m_autoTestLevel.Value;
                Start(IsAutoStop);
            }
        }
    }

    /// <summary>
    /// Null in HL mode, so no targets are drawn; the IsHlMode setter raises Targets for this.
    /// </summary>
    public override IObservableCollection<ITargetCurveViewModel> Targets => IsHlMode ? null : m_mergedTargets;

    public IObservableCollection<TargetLevel> TargetLevels => m_targetLevels;

    public IObservableCollection<ITargetCurveViewModel> LeftTargets => m_targets[0];

    public IObservableCollection<ITargetCurveViewModel> RightTargets => m_targets[1];

    protected override void OnSignalChanged()
    {
        base.OnSignalChanged();
        // A signal change can change the level status, which decides whether current-level targets
        // are shown.
        UpdateCurrentLevelTargets();
    }

    public override bool IsRunning
    {
        get => base.IsRunning;

        protected set
        {
            if (value == IsRunning)
            {
                return;
            }

            base.IsRunning = value;

            // Visible curves are faded while a measurement runs and restored when it stops.
            foreach (var curveVm in VisibleRemCurves)
                curveVm.IsFaded = IsRunning;
        }
    }

    private void UpdateCurrentLevelTargetsLevel(int level)
    {
        foreach (var target in m_currentLevelTargets)
            if (target != null)
                target.InputLevel = level;
    }

    protected override void OnLevelChanged(int level)
    {
        base.OnLevelChanged(level);
        // Percent levels are not dB inputs, so current-level targets keep their last input level.
        if (LevelStatus.IsPercent())
            return;
        UpdateCurrentLevelTargetsLevel(level);
    }

    public override bool IsHlMode
    {
        get { return base.IsHlMode; }
        set
        {
            if (value == m_isHlMode)
                return;
            base.IsHlMode = value;
            OnPropertyChanged("Targets");
            UpdateSpeechBanana();
        }
    }

    protected override void UpdateCurveType()
    {
        base.UpdateCurveType();
        UpdateTargets();
    }

    /// <summary>
    /// Requests made while inactive are dropped; the queued work also checks m_isConstructed.
    /// </summary>
    protected void UpdateTargets()
    {
        if (!IsActive)
            return;
        m_targetUpdater.BeginInvoke();
    }

    private void UpdateTargetsEx()
    {
        if (!m_isConstructed)
            return;
        // Order: per-ear targets, graph scrolling to fit the new values, current-level targets,
        // then the speech banana with recalculation.
        for (int a = 0; a < m_targets.Length; ++a)
            m_targets[a].Update();
        EnsureMaxTargetVisibility();
        UpdateCurrentLevelTargets();
        UpdateSpeechBanana(true);
    }

    public override void OnDataUpdated()
    {
        OnPropertyChanged("CanUseClientReur");
        base.OnDataUpdated();
    }

    protected virtual void UpdateCurrentLevelTargets()
    {
        // Old curves are disposed before clearing. The collection stays empty unless a fitting
        // curve type is set and ShowTargetForCurrentLevel is on with an enabled dB level outside
        // HL mode.
        m_currentLevelTargets.ForEach(t => t.Dispose());
        m_currentLevelTargets.Clear();
        if (!TargetsSupported || FittingCurveType == FittingCurveType.None)
            return;
        if (!(TestSettings?.TargetOverlaySettings?.ShowTargetForCurrentLevel ?? false) ||
            !IsLevelEnabled || LevelStatus != LevelStatus.DB || IsHlMode)
            return;
        m_currentLevelTargets.Add(new DelayedTargetCurveViewModel(FittingCurveType, TargetCalculator, m_level, Earside.Left, true)
        {
            IsSpeechOGram = TestSettings?.SpeechOGramOverlaySettings?.ShowSpeechOGram ?? false,
            DefaultSpeechOGramOffset = TestSettings?.SpeechOGramOverlaySettings?.DefaultSpeechOGramOffset ?? 3
        });
        m_currentLevelTargets.Add(new DelayedTargetCurveViewModel(FittingCurveType, TargetCalculator, m_level, Earside.Right, true)
        {
            IsSpeechOGram = TestSettings?.SpeechOGramOverlaySettings?.ShowSpeechOGram ?? false,
            DefaultSpeechOGramOffset = TestSettings?.SpeechOGramOverlaySettings?.DefaultSpeechOGramOffset ?? 3
        });
    }

    public bool RequireReur
    {
        get { return m_requireReur; }
        set
        {
            if (value == m_requireReur)
                return;
            m_requireReur = value;
            // Flags the data as stale and drops the visible curves, since REUR-based results
            // depend on this setting.
            m_dataNeedsUpdate = true;
            OnPropertyChanged("RequireReur");
            DestroyVisibleCurves(false);
        }
    }

    protected override void OnOverlaySettingsChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case "ShowTargetForCurrentLevel":
                UpdateCurrentLevelTargets();
                break;

            case "ShowSpeechOGram":
                // Sets the flag on every merged curve, KEMAR curves included, taking it from the
                // sender as speech-o-gram settings.
                foreach (var target in m_mergedTargets)
                    target.IsSpeechOGram = (sender as IRemSpeechOGramOverlaySettings).ShowSpeechOGram;
                break;

            case "ShowCanoe":
                UpdateSpeechBanana();
                break;

            default:
                base.OnOverlaySettingsChanged(sender, args);
                break;
        }
    }
    /// <summary>
    /// MSS targets are offered only for REAR and live speech mapping.
    /// </summary>
    protected virtual bool CanShowMSSTarget => TestId is TestId.REAR or TestId.LiveSpeechMap;
    protected virtual void UpdateSpeechBanana(bool recalculate = false)
    {
        bool showTarget = false;
        SpeechBananaTransform speechBananaTransform = null;
        // In HL mode only the canoe flag is used and no transform is passed. Otherwise the
        // transform appears only for the MSS prescription with a non-gain curve type in a
        // supported test, and it is recalculated only when asked.
        if (IsHlMode)
        {
            showTarget = TestSettings?.HLOverlaySettings?.ShowCanoe ?? false;

        }
        else
        {
            if ((FittingPrescriptionType == FittingPrescriptionType.MSS) && !CurveType.IsLikeGain() && CanShowMSSTarget)
                showTarget = true;
            if (showTarget)
                m_speechBananaTransform.AudiometryDataSet = AudDataSet;
            if (showTarget)
            {
                speechBananaTransform = m_speechBananaTransform;
                if (recalculate)
                    m_speechBananaTransform.Update();
            }
        }

        // Only graphs implementing the speech-banana interface are updated; in HL mode their
        // transform is cleared.
        foreach (var graphVm in m_remGraphViewModel)
        {
            if (graphVm is IRemSpeechBananaViewModel speechBananaGraphVm)
            {
                if (IsHlMode)
                {
                    speechBananaGraphVm.ShowHLSpeechBanana = showTarget;
                    speechBananaGraphVm.SpeechBananaTransform = null;
                }
                else
                    speechBananaGraphVm.SpeechBananaTransform = speechBananaTransform;
            }
        }
    }

    protected override RemDataTableViewModel CreateDataTableViewModel()
    {
        // Stays null when there are no extra curves. RECD curves are added only when data exists,
        // with their colour cleared; MPO curves are appended after them.
        List<IRemCurveViewModel> addedCurves = null;
        {
            for (int a = 0; a < 2; ++a)
            {
                var recdCurveVm = m_remViewModel.CreateRecdCurveViewModel(EarsideExtensions.ToEarside(a));
                if (recdCurveVm != null && recdCurveVm.RecdCurveData.HaveRecd)
                {
                    addedCurves ??= [];
                    recdCurveVm.Color = null;
                    addedCurves.Add(recdCurveVm);
                }
            }
        }
        if (m_mpoCurves != null)
        {
            foreach (var curveVm in m_mpoCurves)
            {
                addedCurves ??= [];
                addedCurves.Add(curveVm);
            }
        }
        return new RemDataTableViewModel(TestId, m_visibleRemCurves, m_mergedTargets, m_audiogramCurves, addedCurves);
    }
    #endregion
}
