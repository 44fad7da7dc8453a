/*
 * Runs a speaker calibration dialog around a SpeakerCalibrator, which this view model creates.
 * Commands start and stop the calibrator, and its property changes are passed on to the view. Its
 * data events feed the single curve that is drawn. When the calibrator reports IsCalibrated,
 * Stop(true) runs Accept, which copies the calibrator's left and right data into the current
 * calibration and then calls the subclass's Save. Activate hooks the data events and Deactivate
 * stops any run and unhooks them, so curve data arrives only between the two.
 */
using Common.Data.Rem.Common;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SuiteTools;
using Cores.Core.RemHit;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Modules.RemModule.ViewModels.RemCommon
{
  public abstract class BaseSpeakerCalibrationViewModel : BaseDialogViewModel
  {
    /// <summary>
    /// Resting thickness of the curve line; Start sets 1.5, and Stop or the end of a run returns it
    /// to this value.
    /// </summary>
    private const double c_LineThickness = 2;
    protected IRemHitCore m_remCore;
    protected readonly SpeakerCalibrator m_calibrator;
    protected ISpeakerCalibration m_currentSpeakerCalibration;
    protected readonly RemCurveData m_visibleCurveData;
    protected readonly ReXrCurveViewModel m_visibleCurveViewModel;
    protected SpeakerCalibrator.CalibratorState m_state;
    /// <summary>
    /// While true, the CurrentSpeakerCalibration setter ignores every assignment; this class only
    /// reads the flag.
    /// </summary>
    protected bool m_suppressCurrentSpeakerCalibrationUpdate;
    private SpeakerCalibrationListViewModel m_speakerCalibrationListViewModel;
    /// <summary>
    /// Turned on when Start runs with Ctrl+Shift held; it picks which calibrator event draws the
    /// curve: immediate data normally, stable data in debug mode.
    /// </summary>
    private bool m_debugMode;
    protected OutputType m_outputType = OutputType.AC1;
    private readonly List<int> m_frequencies = new List<int>();

    public BaseSpeakerCalibrationViewModel(
      IRemHitCore remCore,
      SpeakerCalibrator.CalibratorMode mode = SpeakerCalibrator.CalibratorMode.Standard,
      int minFrequency = 0,
      int maxFrequency = 0,
      int octaveBands = 3)
    {
      m_remCore = remCore;
      m_calibrator = new SpeakerCalibrator(remCore, mode, minFrequency, maxFrequency, octaveBands);
      m_calibrator.PropertyChanged += new PropertyChangedEventHandler(OnCalibratorPropertyChanged);
      m_visibleCurveData = new RemCurveData();
      m_visibleCurveViewModel = new ReXrCurveViewModel(m_visibleCurveData, RemCurveType.Sound3D, Earside.Right, "Speaker Calibration")
      {
        Color = new Color?(Colors.DarkBlue),
        LineThickness = c_LineThickness
      };
      // The guards are re-checked through Update(), which runs when ProbeSide or IsCalibrating
      // changes.
      StartCommand = new ManualCommand(new Action(Start), () => CanStart);
      StopCommand = new ManualCommand(() => Stop(), () => IsCalibrating);
      ViewCommand = new ManualCommand(new Action(ViewList));
      m_title = Resources.Speaker_Calibration;
      m_icon = new CalibrationIcon();
      // The OK button is right-aligned only if the base dialog supplies one.
      DialogButton dialogButton = Buttons.FirstOrDefault<DialogButton>(b => b.ButtonType == ButtonType.OK);
      if (dialogButton == null)
        return;
      dialogButton.HorizontalAlignment = HorizontalAlignment.Right;
    }

    public SpeakerCalibrator Calibrator => m_calibrator;

    public RemHitCore RemHitCore => (RemHitCore) m_remCore;

    private ILevelRegulator LevelRegulator => RemHitCore.LevelRegulator;

    /// <summary>
    /// Any button other than OK ends a running calibration without accepting it.
    /// </summary>
    public override void Close(ButtonType buttonType = ButtonType.OK)
    {
      if (!buttonType.IsOK())
        Stop();
      base.Close(buttonType);
    }

    private bool CanStart => !IsCalibrating && m_remCore.IsReady(ProbeSide);

    protected abstract void Save();

    /// <summary>
    /// A side the calibrator has no data for becomes null through ?.. A new calibration goes
    /// through the setter, which redraws and raises the change. An existing one is changed in
    /// place, and the setter's equality check would skip it, so UpdateCurves is called directly.
    /// </summary>
    protected virtual void Accept()
    {
      ISpeakerCalibration master = m_currentSpeakerCalibration ?? CreateSpeakerCalibration(Resources.GenericSpeakerName);
      master.LeftCalibration = (ISpeakerCalibrationData) m_calibrator.SpeakerCalibration.LeftCalibration?.Clone();
      master.RightCalibration = (ISpeakerCalibrationData) m_calibrator.SpeakerCalibration.RightCalibration?.Clone();
      if (m_currentSpeakerCalibration == null)
        CurrentSpeakerCalibration = master;
      else
        UpdateCurves();
      Save();
    }

    protected SpeakerCalibration CreateSpeakerCalibration(string name) => new SpeakerCalibration()
    {
      Name = name,
      OutputType = m_outputType
    };

    /// <summary>
    /// Removing each handler before adding it keeps a repeated Activate from subscribing twice.
    /// </summary>
    protected override void Activate()
    {
      m_calibrator.OnImmediateData -= new NewDataPointsDelegate(OnImmediateDataAvailable);
      m_calibrator.OnImmediateData += new NewDataPointsDelegate(OnImmediateDataAvailable);
      m_calibrator.OnStableData -= new NewDataPointsDelegate(OnStableDataAvailable);
      m_calibrator.OnStableData += new NewDataPointsDelegate(OnStableDataAvailable);
      m_calibrator.Activate();
    }

    protected override void Deactivate()
    {
      // The run is stopped before the handlers are removed, so it ends while still wired to the
      // curve.
      Stop();
      m_calibrator.Deactivate();
      m_calibrator.OnImmediateData -= new NewDataPointsDelegate(OnImmediateDataAvailable);
      m_calibrator.OnStableData -= new NewDataPointsDelegate(OnStableDataAvailable);
    }

    public ManualCommand StartCommand { get; }

    public ManualCommand StopCommand { get; }

    public ManualCommand ViewCommand { get; }

    /// <summary>
    /// Clears the drawn curve before a new run. A failing calibrator Start is shown as a warning
    /// box and not rethrown.
    /// </summary>
    protected virtual void Start()
    {
      m_visibleCurveData.Points = null;
      m_visibleCurveViewModel.LineThickness = 1.5;
      if (KeyboardHelper.IsCtrlShiftDown)
        m_debugMode = true;
      try
      {
        m_calibrator.Start();
      }
      catch (Exception ex)
      {
        SuiteProps.WarningMessageBox(ex.Message);
      }
    }

    /// <summary>
    /// Only the accept path (reached when IsCalibrated turns true) writes the result through Accept
    /// and Save.
    /// </summary>
    protected virtual void Stop(bool accept = false)
    {
      m_calibrator.Stop(accept);
      m_visibleCurveViewModel.LineThickness = c_LineThickness;
      if (!accept)
        return;
      Accept();
    }

    public virtual ISpeakerCalibration CurrentSpeakerCalibration
    {
      get => m_currentSpeakerCalibration;
      set
      {
        if (m_suppressCurrentSpeakerCalibrationUpdate || value == m_currentSpeakerCalibration)
          return;
        m_currentSpeakerCalibration = value;
        UpdateCurves();
        OnPropertyChanged(nameof (CurrentSpeakerCalibration));
      }
    }

    /// <summary>
    /// Redraws for the current SpeakerSide. Each result GainPoint becomes a ProbePoint with 0.0 as
    /// its third value, and the EqPoints are copied into the calibrator's own EqualizerPoints
    /// collection. With no calibration or no data for that side, the curve and the list are
    /// cleared.
    /// </summary>
    protected void UpdateCurves()
    {
      GainPoint[] resultPoints = CurrentSpeakerCalibration?.Get(SpeakerSide)?.ResultPoints;
      if (resultPoints == null)
      {
        m_visibleCurveData.Points = null;
        VisibleEqualizerPoints.Clear();
      }
      else
      {
        m_visibleCurveData.Points = resultPoints.Select<GainPoint, ProbePoint>(p => new ProbePoint(p.Frequency, p.Gain, 0.0)).ToArray<ProbePoint>();
        VisibleEqualizerPoints.Clear();
        foreach (EqPoint equalizerPoint in CurrentSpeakerCalibration.Get(SpeakerSide).CalibrationPoints)
          VisibleEqualizerPoints.Add(equalizerPoint);
      }
    }

    public virtual Earside SpeakerSide
    {
      get => m_calibrator.SpeakerSide;
      set
      {
        if (value == SpeakerSide)
          return;
        m_calibrator.SpeakerSide = value;
        // A single-side speaker pulls the probe to the same side; otherwise ProbeSide is left as
        // it was.
        if (SpeakerSide.IsSingleSide())
          ProbeSide = SpeakerSide;
        UpdateCurves();
      }
    }

    public virtual Earside ProbeSide
    {
      get => m_calibrator.ProbeSide;
      set
      {
        if (ProbeSide == value)
          return;
        m_calibrator.ProbeSide = value;
        StartCommand.Update();
      }
    }

    public virtual OutputType OutputType
    {
      get => m_outputType;
      set => SetProperty(value, ref m_outputType, nameof (OutputType));
    }

    public List<int> Frequencies => m_frequencies;

    public bool IsCalibrating => m_calibrator.IsCalibrating;

    public ReXrCurveViewModel RemCurveViewModel => m_visibleCurveViewModel;

    public IObservableCollection<EqPoint> VisibleEqualizerPoints => m_calibrator.EqualizerPoints;

    protected abstract override FrameworkElement GenerateView();

    internal SpeakerCalibrator.CalibratorState State
    {
      get => m_state;
      set => SetProperty(value, ref m_state, nameof (State));
    }

    /// <summary>
    /// Draws live points unless debug mode is on; the earside argument is not used.
    /// </summary>
    private void OnImmediateDataAvailable(Earside earside, ProbePoint[] points)
    {
      if (m_debugMode)
        return;
      m_visibleCurveData.SetPoints(points);
    }

    /// <summary>
    /// Draws only in debug mode, the counterpart of OnImmediateDataAvailable.
    /// </summary>
    private void OnStableDataAvailable(Earside earside, ProbePoint[] points)
    {
      if (!m_debugMode)
        return;
      m_visibleCurveData.SetPoints(points);
    }

    /// <summary>
    /// Maps calibrator property names to actions; any other name is ignored.
    /// </summary>
    private void OnCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      string propertyName = args.PropertyName;
      if (!(propertyName == "IsCalibrating"))
      {
        if (!(propertyName == "IsCalibrated"))
        {
          if (propertyName == "ProbeSide")
            OnPropertyChanged(nameof (ProbeSide));
          else if (propertyName == "SpeakerSide")
          {
            OnPropertyChanged(nameof (SpeakerSide));
            UpdateCurves();
          }
          else
            return;
        }
        else
        {
          // Only a change to calibrated (true) triggers the accepting stop.
          if (!m_calibrator.IsCalibrated)
            return;
          Stop(true);
          return;
        }
      }
      else
      {
        // While calibrating the line is 2 × 0.75 = 1.5 thick, and 2 otherwise.
        m_visibleCurveViewModel.LineThickness = c_LineThickness * (m_calibrator.IsCalibrating ? 0.75 : 1.0);
        OnPropertyChanged(nameof (IsCalibrating));
        StartCommand.Update();
        StopCommand.Update();
      }
    }

    protected virtual SpeakerCalibrationListViewModel CreateSpeakerCalibrationListViewModel() => new SpeakerCalibrationListViewModel(false);

    /// <summary>
    /// The list view model is created once and reused, and it is handed the current calibration
    /// before each showing.
    /// </summary>
    protected virtual void ViewList()
    {
      if (m_speakerCalibrationListViewModel == null)
        m_speakerCalibrationListViewModel = CreateSpeakerCalibrationListViewModel();
      m_speakerCalibrationListViewModel.SpeakerCalibration = m_currentSpeakerCalibration;
      SuiteProps.Dialog.ShowDialog(m_speakerCalibrationListViewModel);
    }
  }
}
