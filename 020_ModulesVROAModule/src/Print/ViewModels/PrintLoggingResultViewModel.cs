/*
 * Configures and renders a printable table of VROA logging results by driving a
 * VRALoggingViewModel shown in a VRALoggingTableView. The print settings (split modes, empty-cell
 * hiding, minimum results, ear, transducer and frequency choices) live in this object, are saved
 * to JSON on an opt-in basis, and are pushed into the logging view model when they change. Setting
 * Sessions picks the VROA session and feeds its data set to the view model. Load creates the view
 * model and its view, restores the saved selections, and applies defaults when no usable
 * transducer list was restored. The nested row classes write back through their editor, so ticking
 * a frequency or transducer updates the table's filters at once.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.VROA;
using Common.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Modules.VROAModule.Print.Views;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Print.ViewModels {
  /// <summary>
  /// Only members marked JsonProperty are saved; the logging view model, the session and the
  /// frequency rows are rebuilt at runtime instead.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class PrintLoggingResultViewModel : PrintElementViewModel {
    /// <summary>
    /// One checkbox row for a frequency; the constructor sets the selection without side effects,
    /// and only later changes to IsSelected recompute the filter.
    /// </summary>
    public class SelectedFrequency : PropertyChangeHelper {

      #region Private Fields

      private readonly PrintLoggingResultViewModel m_editor;

      private bool m_isSelected;

      #endregion Private Fields

      #region Public Constructors

      public SelectedFrequency( PrintLoggingResultViewModel editor, int frequency, bool isSelected = false ) {
        m_editor = editor;
        m_isSelected = isSelected;
        Frequency = frequency;
      }

      #endregion Public Constructors

      #region Public Properties

      public int Frequency { get; set; }

      public bool IsSelected {
        get => m_isSelected;
        set {
          if ( SetProperty( value, ref m_isSelected ) ) {
            // The filter is rebuilt from every row in row order, e.g. ticked 500 and 2000 gives
            // [500, 2000], and goes straight to the logging view model, which Load creates before
            // it re-applies saved selections.
            m_editor.m_loggingViewModel.FrequenciesFilter = m_editor.VRAPrintSelectedFrequencies.Where( s => s.IsSelected ).Select( f => f.Frequency ).ToList();
          }
        }
      }

      #endregion Public Properties
    }

    /// <summary>
    /// One checkbox row for a transducer; changes to IsSelected go through the editor's
    /// TransducersFilter property, which also forwards the list to the logging view model.
    /// </summary>
    public class SelectedTransducer : PropertyChangeHelper {
      #region Private Fields

      private readonly PrintLoggingResultViewModel m_editor;

      private bool m_isDisabled;

      private bool m_isSelected;

      private TransducerType m_transducer;

      #endregion Private Fields

      #region Public Constructors

      public SelectedTransducer( PrintLoggingResultViewModel editor, TransducerType t, bool isSelected = false, bool isDisabled = false ) {
        m_editor = editor;
        m_isDisabled = isDisabled;
        m_isSelected = isSelected;
        m_transducer = t;
      }

      #endregion Public Constructors

      #region Public Properties

      public bool IsDisabled {
        get => m_isDisabled;
        set => SetProperty( value, ref m_isDisabled );
      }

      public bool IsSelected {
        get => m_isSelected;
        set {
          if ( SetProperty( value, ref m_isSelected ) ) {
            var selected = m_editor.VRAPrintSelectedTransducers.Where( s => s.IsSelected );
            // Order follows the rows, e.g. rows Bone, FF, AC with FF and AC ticked give [FF, AC].
            m_editor.TransducersFilter = selected.Select( i => i.m_transducer ).ToList();
          }
        }
      }

      /// <summary>
      /// Not saved; UpdateAvailableTransducers matches incoming rows to transducers by this text.
      /// </summary>
      [JsonIgnore]
      public string TransducerName => m_transducer.ToString();

      public TransducerType TransducerType {
        get => m_transducer;
        set => SetProperty( value, ref m_transducer );
      }

      #endregion Public Properties

    }

    #region Private Fields

    /// <summary>
    /// Shared by every instance and handed out as-is by EnabledEarSides when no single ear is
    /// chosen.
    /// </summary>
    private static readonly Earside[] m_allEars = new Earside[] { Earside.Both, Earside.Left, Earside.Right };

    private List<int> m_frequenciesFilter = new List<int>();

    private bool m_hideEmptyCells = true;

    private bool m_isSplitByFrequency;

    private bool m_isSplitByTransducer = true;

    private VRALoggingViewModel m_loggingViewModel;

    private bool m_showMinResults;

    private List<TransducerType> m_transducersFilter = new List<TransducerType>();

    /// <summary>
    /// Order in which rows are offered whenever the full transducer set is used.
    /// </summary>
    private readonly TransducerType[] allTransducers = new TransducerType[] { TransducerType.Bone, TransducerType.FF, TransducerType.AC };

    /// <summary>
    /// Backs VRAPrintSelectedTransducers; stays null until a list is restored or Load builds one,
    /// and Load reads null as no saved layout.
    /// </summary>
    private IList<SelectedTransducer> m_vraPrintAvailableTransducers;

    /// <summary>
    /// Holds the saved frequency choice: the four defaults apply to a new element, OnSerializing
    /// overwrites it with the ticked frequencies, and UpdateSelectedFrequencies reads it back into
    /// the rows.
    /// </summary>
    private IList<int> m_vraPrintAvailableFrequencies  = new List<int> { 500, 1000, 2000, 4000 };

    private ISession m_vroaSession;

    /// <summary>
    /// None stands for all three ears.
    /// </summary>
    private Earside m_vraPrintSelectedEarside = Earside.None;

    #endregion Private Fields

    #region Public Constructors

    public PrintLoggingResultViewModel() {
      Name = "Logging Results";
      GroupId = PrintElementGroupId.VROA;
      StatusText = Name;

      // Runs here so VRAPrintSelectedFrequencies is never null; rows are created through their
      // constructor, so nothing is sent to the logging view model, which does not exist yet.
      UpdateSelectedFrequencies();
    }

    #endregion Public Constructors

    #region Public Properties

    public override double? DefaultHeight => 600;

    public override double? DefaultWidth => 750;

    [JsonIgnore]
    public List<int> FrequenciesFilter {
      get => m_frequenciesFilter;
      set {
        SetProperty(value, ref m_frequenciesFilter, () => m_loggingViewModel.SafeCallProperty(vm => vm.FrequenciesFilter = value));
      }
    }

    [JsonProperty]
    public bool HideEmptyCells {
      get => m_hideEmptyCells;
      set {
        // The second test forces a push when the view model disagrees even though the stored value
        // is unchanged, as when Load sets true over a saved true.
        if(SetProperty(value, ref m_hideEmptyCells) ||  m_loggingViewModel?.HideEmptyCells != value) {
          m_loggingViewModel.SafeCallProperty(vm => vm.HideEmptyCells = value);
        }
      }
    }

    [JsonProperty]
    public bool IsSplitByFrequency {
      get => m_isSplitByFrequency;
      set => SetProperty(value, ref m_isSplitByFrequency, () => m_loggingViewModel.SafeCallProperty(vm => vm.IsSplitByFrequency = value));
    }

    [JsonProperty]
    public bool IsSplitByTransducer {
      get => m_isSplitByTransducer;
      set => SetProperty(value, ref m_isSplitByTransducer, () => m_loggingViewModel.SafeCallProperty(vm => vm.IsSplitByTransducer = value));
    }

    [JsonProperty]
    public bool ShowMinResults {
      get => m_showMinResults;
      set => SetProperty(value, ref m_showMinResults, () => m_loggingViewModel.SafeCallProperty(vm => vm.ShowMinResults = value));
    }

    [CloneIgnore]
    public override IList<ISession> Sessions {
      get => base.Sessions;
      set {
        base.Sessions = value;

        // If Sessions is null, the previously found session is kept; if there is no VROA session,
        // it becomes null and nothing is pushed.
        if ( Sessions != null ) {
          m_vroaSession = Sessions.FirstOrDefault( n => n.ModuleId == ModuleId.VROA );

          if ( m_vroaSession != null ) {
            SetLoggingVMData();
          }
        }
      }
    }

    [JsonProperty]
    public List<TransducerType> TransducersFilter {
      get => m_transducersFilter;
      set => SetProperty(value, ref m_transducersFilter, () => m_loggingViewModel.SafeCallProperty(vm => vm.TransducersFilter = value));
    }

    /// <summary>
    /// Replace makes Json.NET assign a new list instead of adding the saved values to the default
    /// four, which would leave the defaults ticked.
    /// </summary>
    [JsonProperty( ObjectCreationHandling = ObjectCreationHandling.Replace )]
    public IList<int> VRAPrintAvailableFrequencies {
      get => m_vraPrintAvailableFrequencies;
      set => SetProperty( value, ref m_vraPrintAvailableFrequencies );
    }

    [JsonProperty]
    public Earside VRAPrintSelectedEarside {
      get => m_vraPrintSelectedEarside;
      set {
        if ( SetProperty( value, ref m_vraPrintSelectedEarside ) ) {
          if ( m_loggingViewModel != null ) {
            // None widens the ear filter to all three ears; the transducer filter is then
            // recomputed because EnabledTransducers depends on the ear.
            if ( m_vraPrintSelectedEarside == Earside.None ) {
              m_loggingViewModel.EarsFilter = new List<Earside>() { Earside.Both, Earside.Left, Earside.Right };
            }
            else {
              m_loggingViewModel.EarsFilter = new List<Earside>() { m_vraPrintSelectedEarside };
            }
            m_loggingViewModel.TransducersFilter = EnabledTransducers();
          }
          // Raised so bound views re-read the transducer rows and filter after the ear changes.
          OnPropertyChanged( nameof( VRAPrintSelectedTransducers ) );
          OnPropertyChanged( nameof( TransducersFilter ) );
        }
      }
    }

    [JsonIgnore]
    [CloneIgnore]
    public IList<SelectedFrequency> VRAPrintSelectedFrequencies { get; private set; }

    /// <summary>
    /// The setter does not keep the given list; it builds new rows from it, each tied to this
    /// instance.
    /// </summary>
    [JsonProperty]
    public IList<SelectedTransducer> VRAPrintSelectedTransducers {
      get => m_vraPrintAvailableTransducers;
      set => UpdateAvailableTransducers(value);
    }

    #endregion Public Properties

    #region Public Methods

    public override bool Load( bool printing ) {
      base.Load( printing );

      // Setting Sessions may already have created the view model through SetLoggingVMData.
      if ( m_loggingViewModel == null ) {
        m_loggingViewModel = new VRALoggingViewModel( SeldavexServiceProvider.ResolveOrDefault<Common.Interfaces.ModuleInterface.IModuleController>(), true );
      }

      using( var s = new Suppressor( m_loggingViewModel, true ) ) {
        Content = new VRALoggingTableView( m_loggingViewModel );

        var updateData = false;
        // Re-applies VRAPrintAvailableFrequencies, as restored from JSON, to the existing rows;
        // each changed row's setter writes to the view model created above.
        UpdateSelectedFrequencies();

        // A null list means no layout was restored; an Undefined entry means the saved transducer data
        // could not be read. Either way the list is rebuilt from all transducers and the defaults
        // below are applied.
        if ( m_vraPrintAvailableTransducers == null || m_vraPrintAvailableTransducers.Any( t => t.TransducerType == TransducerType.Undefined ) ) {
          updateData = true;
          UpdateAvailableTransducers();
        }

        // Defaults for a new or unreadable layout: hide empty cells and select Both, which also
        // recomputes the transducer filter.
        if(updateData) {
          HideEmptyCells = true;
          VRAPrintSelectedEarside = Earside.Both;
        }

        // Pushes every setting again; it does nothing if the session has no usable data set.
        SetLoggingVMData();

        // The settings view is only for on-screen editing, so printing skips it; Load returns true
        // on both paths.
        if ( Content != null ) {
          if ( !printing ) {
            SettingsView = new PrintLoggingResultSettingsView( this );
          }
          return true;
        }
        return true;

      }
    }



    #endregion Public Methods

    #region Internal Serialization Methods/Properties

    [System.Runtime.Serialization.OnSerializing]
    internal void OnSerializing( System.Runtime.Serialization.StreamingContext context ) {
      // Stores only the ticked frequencies, e.g. ticked 1000 and 4000 saves [1000, 4000]; with no
      // rows it saves null, which loads back as nothing ticked.
      VRAPrintAvailableFrequencies = VRAPrintSelectedFrequencies?.Where( f => f.IsSelected ).Select( f => f.Frequency ).ToList();
    }

    #endregion Internal Serialization Methods/Properties

    #region Private Methods

    private IList<Earside> EnabledEarSides() {
      if ( m_vraPrintSelectedEarside == Earside.None ) {
        return m_allEars;
      }

      return new List<Earside> { m_vraPrintSelectedEarside };
    }

    private List<int> EnabledFrequencies() {
      return VRAPrintSelectedFrequencies.Where( s => s.IsSelected ).Select( f => f.Frequency ).ToList();
    }

    private List<TransducerType> EnabledTransducers() {
      // When IsDualSide holds, the filter is fixed to bone; otherwise it is the ticked rows, or an
      // empty list when there are no rows.
      if ( VRAPrintSelectedEarside.IsDualSide() ) {
        return new List<TransducerType> { TransducerType.Bone };
      }
      else {
        return VRAPrintSelectedTransducers?.Where( s => s.IsSelected ).Select( f => f.TransducerType ).ToList() ?? new List<TransducerType>();
      }
    }

    /// <summary>
    /// Prefers a TraditionalVRA data set. Otherwise a VROA set is used only if at least one entry
    /// lacks ExtraData; a set whose entries all carry ExtraData, including an empty set, is treated
    /// as a training test and yields null.
    /// </summary>
    internal static VROADataSet FindDataSet( ISession session ) {
      if ( session == null ) {
        return null;
      }

      VROADataSet dataSet = null;

      dataSet = session.FirstOrDefault( n => n.TestId == TestId.TraditionalVRA ) as VROADataSet;

      if ( dataSet == null ) {
        dataSet = session.FirstOrDefault( n => n.TestId == TestId.VROA ) as VROADataSet;

        if ( dataSet != null ) {
          var trainingTest = !dataSet.Any( c => c.ExtraData == null );

          if ( trainingTest ) {
            dataSet = null;
          }
        }
      }

      return dataSet;
    }

    /// <summary>
    /// Copies the data set and every current setting into the logging view model, creating it if
    /// Sessions is set before Load; the results table is shown and the no-sound trial table hidden.
    /// With no data set it returns and leaves the view model unchanged.
    /// </summary>
    private void SetLoggingVMData() {
      VROADataSet dataSet = PrintLoggingResultViewModel.FindDataSet( m_vroaSession );

      if ( dataSet == null ) {
        return;
      }

      if ( m_loggingViewModel == null ) {
        m_loggingViewModel = new VRALoggingViewModel( SeldavexServiceProvider.ResolveOrDefault<Common.Interfaces.ModuleInterface.IModuleController>(), true );
      }

      using( var s = new Suppressor( m_loggingViewModel, true ) ) {
        m_loggingViewModel.DataSet = dataSet;
        m_loggingViewModel.HideEmptyCells = m_hideEmptyCells;
        m_loggingViewModel.ShowNoSoundTrialTable = false;

        m_loggingViewModel.ShowResultsTable = true;
        m_loggingViewModel.IsSplitByFrequency = IsSplitByFrequency;
        m_loggingViewModel.IsSplitByTransducer = IsSplitByTransducer;
        m_loggingViewModel.FrequenciesFilter = EnabledFrequencies();
        m_loggingViewModel.TransducersFilter = EnabledTransducers();
        m_loggingViewModel.EarsFilter = EnabledEarSides();
      }
    }

    /// <summary>
    /// Rebuilds the list from the given entries and keeps each one's selection by matching on
    /// transducer name. With null, with no sessions or with any Undefined entry, all transducers are
    /// offered and none are selected.
    /// </summary>
    private void UpdateAvailableTransducers( IList<SelectedTransducer> selectedTransducerIds = null ) {
      m_vraPrintAvailableTransducers = new List<SelectedTransducer>();

      // A null Sessions does not count as empty, so in that case the input's own transducers are
      // used.
      var transducers = selectedTransducerIds?.Select( t => t.TransducerType ).ToArray();
      // An Undefined entry means the saved data is unusable, so the full transducer set is used.
      var printTypes = (Sessions?.Count == 0 || selectedTransducerIds == null || selectedTransducerIds.Any( t => t.TransducerType == TransducerType.Undefined ))
        ? allTransducers
        : transducers;

      if ( selectedTransducerIds == null ) {
        foreach ( var transducer in printTypes ) {
          m_vraPrintAvailableTransducers.Add( new SelectedTransducer( this, transducer ) );
        }
      }
      else {
        // Selection comes from the first input row with the same name; with sessions present,
        // input [FF ticked, AC] gives rows FF ticked and AC, and with no sessions it gives Bone,
        // FF ticked and AC.
        foreach ( var transducer in printTypes ) {
          var foundTransducer = selectedTransducerIds.FirstOrDefault( f => f.TransducerName == transducer.ToString() );
          var isFoundTransducerSelected = foundTransducer?.IsSelected ?? false;

          m_vraPrintAvailableTransducers.Add( new SelectedTransducer( this, transducer, isFoundTransducerSelected ) );
        }
      }
    }

    /// <summary>
    /// Rows cover every AudConstants frequency and are ticked when listed in
    /// m_vraPrintAvailableFrequencies, so a null list leaves all unticked; the first call creates
    /// the rows, and later calls only update IsSelected.
    /// </summary>
    private void UpdateSelectedFrequencies() {
      if ( VRAPrintSelectedFrequencies == null ) {
        VRAPrintSelectedFrequencies = new List<SelectedFrequency>();
        foreach ( var freq in AudConstants.Frequencies) {
          VRAPrintSelectedFrequencies.Add( new SelectedFrequency( this, freq, m_vraPrintAvailableFrequencies?.Contains( freq ) ?? false ) );
        }
      }
      else {
        foreach ( var f in VRAPrintSelectedFrequencies ) {
          f.IsSelected = m_vraPrintAvailableFrequencies?.Contains( f.Frequency ) ?? false;
        }
      }
    }

    #endregion Private Methods
  }
}
