/*
 * Builds the logging view for audiometry results: grid tables of log points grouped by frequency,
 * transducer and ear side, plus a numbered table of no-sound trials (NST) with a response
 * percentage. The data comes from an assigned data set or, failing that, from the data set of a
 * linked test view model. Changing a filter, a split flag or the data set calls Update, which
 * rebuilds both tables. Callers can nest Suppress calls so that Update does nothing until the last
 * release. Single points can be added, replaced or removed without a full rebuild when a matching
 * table already exists. Dispose removes the two event subscriptions that the constructors add.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Interop;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Collections;
using System.Linq;
using Common.Config.TestSettings;
using Common.Data.Aud.Common;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;

namespace Modules.VROAModule.ViewModels
{
	/// <summary>
	/// Serves both a live window tied to a running test and a printing instance built from a module
	/// controller. Implements a depth-counted suppression of updates and a window type for the host
	/// to open.
	/// </summary>
	public class VRALoggingViewModel : BaseViewModel, IWindowViewModel, ISuppressable, IDisposable
    {
        /// <summary>
        /// Gives access to the settings and telemetry used by the constructors.
        /// </summary>
        protected readonly IModuleController m_moduleController;
        /// <summary>
        /// Null for printing instances, so every use goes through a null check or the DataSet
        /// fallback.
        /// </summary>
        private readonly TraditionalVRATestViewModel m_testViewModel;
        /// <summary>
        /// An explicitly assigned data set; when null, DataSet reads the test view model's set
        /// instead.
        /// </summary>
        private AudiometryDataSet m_dataSet;
        private bool m_showNoSoundTrialTable;
        private bool m_showResultsTable;
        /// <summary>
        /// Mirrors FrequenciesFilter as an array, refreshed whenever that filter changes.
        /// </summary>
        private int[] m_frequencies;
        private List<double> m_levels;
        private IList<TransducerType> m_transducerTypes;
        private bool m_hideEmptyCells;
        private bool m_isSplitByEarside;
        private bool m_isSplitByFrequency;
        private bool m_isSplitByTransducer;
        /// <summary>
        /// Number of rows in the NST table, kept in step by UpdateNSTResults.
        /// </summary>
        private int m_nstTotalX;
        /// <summary>
        /// Share of NST rows that are responses, as a percentage from 0 to 100.
        /// </summary>
        private double m_nstXPct;
        /// <summary>
        /// Static, so it is shared by every instance: the telemetry event goes out once for all
        /// logging view models, not once per window.
        /// </summary>
        private static bool m_isTelemetrySent;

        /// <summary>
        /// The three filters start as empty lists; BuildTables treats an empty or null filter as
        /// "no filter" and uses the values found in the data.
        /// </summary>
        private IList<Earside> m_earsFilter = new List<Earside>();
        private IList<int> m_frequenciesFilter = new List<int>();
        private IList<TransducerType> m_transducersFilter = new List<TransducerType>();
        #region Properties

        private readonly AsyncObservableCollection<LoggingTableViewModel> m_tables = new AsyncObservableCollection<LoggingTableViewModel>();

        private readonly AsyncObservableCollection<LoggingNstViewModel> m_nstTable =
            new AsyncObservableCollection<LoggingNstViewModel>();
        
        private bool m_showMinResults;

        private bool m_showLevelsOnRight;
        #endregion
        #region Constructors

        /// <summary>
        /// Shared setup for both public constructors: loads the three settings objects and
        /// subscribes to the VROA settings so that WindowRenderMode can be re-announced.
        /// </summary>
        private VRALoggingViewModel(IModuleController moduleController)
        {
            m_moduleController = moduleController;
            ShowResultsTable = false;
            ShowNoSoundTrialTable = false;
            ShowLegend = false;
            VROASettings = m_moduleController.SettingsManager.GetSetting<VROASettings>();
            VRACommonSettings = m_moduleController.SettingsManager.GetSetting<VRACommonSettings>();
            GeneralSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();

            VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;

            // Totals start at zero so bindings show a defined value before the first NST build.
            NstTotalX = 0;
            NstXPct = 0.0;

            // The static flag is set before the event is sent, so a second instance created later
            // skips it.
            if (!m_isTelemetrySent)
            {
                m_isTelemetrySent = true;
                m_moduleController?.TelemetryControl?.Event("VRA", "Using VRA Logging");
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VRALoggingViewModel"/> class.
        /// </summary>
        /// <param name="moduleController">The module controller.</param>
        /// <param name="isPrinting">Indicates if this is for printing purpose.</param>
        public VRALoggingViewModel(IModuleController moduleController, bool isPrinting = false)
            : this(moduleController)
        {
            // IsPrinting is get-only, so it can only be fixed here, at construction.
            IsPrinting = isPrinting;
            
            // Special cases 
            if (isPrinting)
            {
                // A printed page hides the minimum results and keeps levels off the right side.
                ShowMinResults = false;
                ShowLevelsOnRight = false;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VRALoggingViewModel"/> class.
        /// </summary>
        /// <param name="testViewModel">The test view model.</param>
        public VRALoggingViewModel(TraditionalVRATestViewModel testViewModel)
            : this(testViewModel.ModuleController)
        {
            // Assigned before the Show* setters below, because a rebuild triggered by them reads
            // DataSet, which falls back to this view model's data set.
            m_testViewModel = testViewModel;
            // Written to the field directly so that no Update runs before setup is done.
            m_hideEmptyCells = true;
            IsPrinting = false;
            ShowResultsTable = true;
            ShowNoSoundTrialTable = true;
            ShowLegend = true;
            
            // Special cases 
            ShowMinResults = true;
            ShowLevelsOnRight = true;

            // Rebuilds when the test view model announces a new DataSet; Dispose removes this
            // handler.
            m_testViewModel.PropertyChanged += OnVRATestViewModelPropertyChanged;

            // Builds the tables right away only when the test already has data; otherwise the
            // first DataSet change triggers the build.
            if (DataSet != null)
            {
                Update();
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the data set.
        /// </summary>
        /// <value>
        /// The data set.
        /// </value>
        public AudiometryDataSet DataSet
        {
            get
            {
                // The field takes priority; setting it back to null makes the getter return the
                // test view model's set again.
                return m_dataSet ?? m_testViewModel?.DataSet;
            }

            set
            {
                // Compares by reference, so assigning the same instance again does not rebuild,
                // even if its contents changed.
                if (!ReferenceEquals(m_dataSet, value))
                {
                    m_dataSet = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Gets the curve data.
        /// </summary>
        /// <param name="e">The earside.</param>
        /// <param name="t">The transducer type.</param>
        /// <returns>
        /// The curve data.
        /// </returns>
        public AudiometryCurveData GetCurveData(Earside e, TransducerType t)
        {
            // Returns the first curve matching both keys, or null when there is no data set or no
            // match.
            return DataSet?.FirstOrDefault(c => c.Earside == e && c.TransducerType == t);
        }

        /// <summary>
        /// Gets the log data.
        /// </summary>
        /// <param name="e">The earside.</param>
        /// <param name="t">The transducer type.</param>
        /// <returns>
        /// The log data.
        /// </returns>
        public VRALogData GetLogData(Earside e, TransducerType t)
        {
            // Null when no curve matches or its ExtraData is not VRALogData.
            return GetCurveData(e, t)?.ExtraData as VRALogData;
        }

        /// <summary>
        /// Gets the log data.
        /// </summary>
        /// <param name="c">The column view model.</param>
        /// <returns>
        /// The log data.
        /// </returns>
        public VRALogData GetLogData(LoggingColumnViewModel c)
        {
            return GetLogData(c.Earside, c.TransducerType);
        }
        /// <summary>
        /// Gets or sets the ears filter.
        /// </summary>
        /// <value>
        /// The ears filter.
        /// </value>
        public IList<Earside> EarsFilter
        {
            get => m_earsFilter;
            // Passes Update as the callback, so the tables rebuild after the filter list is
            // replaced; changing items inside the existing list does not trigger it.
            set => SetProperty(value, ref m_earsFilter, Update);
        }
        /// <summary>
        /// Gets or sets the frequencies filter.
        /// </summary>
        /// <value>
        /// The frequencies filter.
        /// </value>
        public IList<int> FrequenciesFilter
        {
            get => m_frequenciesFilter;
            set
            {
                // Frequencies is refreshed before Update, so the rebuilt tables and the
                // Frequencies binding agree.
                if (SetProperty(value, ref m_frequenciesFilter))
                {
                    Frequencies = m_frequenciesFilter.ToArray();
                    Update();
                }
            }
        }
        /// <summary>
        /// Gets or sets the transducers filter.
        /// </summary>
        /// <value>
        /// The transducers filter.
        /// </value>
        public IList<TransducerType> TransducersFilter
        {
            get => m_transducersFilter;
            set
            {
                if (SetProperty(value, ref m_transducersFilter))
                {
                    // Copies the filter into TransducerTypes; a null filter leaves TransducerTypes
                    // null.
                    TransducerTypes = m_transducersFilter?.ToList();
                    Update();
                }
            }
        }
        /// <summary>
        /// Gets or sets the frequencies.
        /// </summary>
        /// <value>
        /// The frequencies.
        /// </value>
        public int[] Frequencies
        {
            get => m_frequencies;
            // No rebuild here; only FrequenciesFilter drives the table layout.
            set => SetProperty(value, ref this.m_frequencies);
        }

        /// <summary>
        /// Gets the general settings.
        /// </summary>
        /// <value>
        /// The general settings.
        /// </value>
        public GeneralSettings GeneralSettings { get; }

        /// <summary>
        /// Gets a value indicating whether [hide empty cells].
        /// </summary>
        /// <value>
        /// <c>true</c> if [hide empty cells]; otherwise, <c>false</c>.
        /// </value>
        public bool HideEmptyCells
        {
            get => m_hideEmptyCells;
            // Update runs as the change callback.
            set => SetProperty(value, ref m_hideEmptyCells, Update);
        }
        /// <summary>
        /// Gets a value indicating whether this instance is printing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is printing; otherwise, <c>false</c>.
        /// </value>
        public bool IsPrinting { get; }

        /// <summary>
        /// When true, each ear side gets its own table instead of sharing one.
        /// </summary>
        public bool IsSplitByEarside
        {
            get => m_isSplitByEarside;
            set => SetProperty(value, ref m_isSplitByEarside, Update);
        }

        /// <summary>
        /// When true, each frequency gets its own table.
        /// </summary>
        public bool IsSplitByFrequency
        {
            get => m_isSplitByFrequency;
            set => SetProperty(value, ref m_isSplitByFrequency, Update);
        }

        /// <summary>
        /// When true, each transducer gets its own table.
        /// </summary>
        public bool IsSplitByTransducer
        {
            get => m_isSplitByTransducer;
            set => SetProperty(value, ref m_isSplitByTransducer, Update);
        }
        /// <summary>
        /// Gets or sets the levels.
        /// </summary>
        /// <value>
        /// The levels.
        /// </value>
        public List<double> Levels
        {
            get => m_levels;
            set => SetProperty(value, ref this.m_levels);
        }
        /// <summary>
        /// Gets the tables.
        /// </summary>
        /// <value>
        /// The tables.
        /// </value>
        public AsyncObservableCollection<LoggingTableViewModel> LoggingTables => m_tables;

        public AsyncObservableCollection<LoggingNstViewModel> NstTable => m_nstTable;

        /// <summary>
        /// Gets a value indicating whether [show legend].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show legend]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLegend { get; }
        /// <summary>
        /// Gets or sets a value indicating whether [show minimum results].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show minimum results]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowMinResults
        {
            get => m_showMinResults;
            set => SetProperty(value, ref this.m_showMinResults);
        }
        /// <summary>
        /// Gets or sets a value indicating whether [show levels on right].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show levels on right]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLevelsOnRight
        {
            get => m_showLevelsOnRight;
            set => SetProperty(value, ref this.m_showLevelsOnRight);
        }
        /// <summary>
        /// Display the NST table.
        /// </summary>
        public bool ShowNoSoundTrialTable
        {
            get => m_showNoSoundTrialTable;
            // Turning the flag on or off rebuilds the NST table through the callback.
            set => SetProperty(value, ref m_showNoSoundTrialTable, BuildNstTable); 
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show results table].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show results table]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowResultsTable
        {
            get => m_showResultsTable;
            set => SetProperty(value, ref m_showResultsTable);
        }

        /// <summary>
        /// Total number of NST rows; bound for display.
        /// </summary>
        public int NstTotalX
        {
            get => m_nstTotalX;
            set => SetProperty(value, ref m_nstTotalX);
        }

        /// <summary>
        /// Percentage of NST rows with a response; see UpdateNSTResults.
        /// </summary>
        public double NstXPct
        {
            get => m_nstXPct;
            set => SetProperty(value, ref m_nstXPct);
        }
        /// <summary>
        /// Gets or sets the transducer types.
        /// </summary>
        /// <value>
        /// The transducer types.
        /// </value>
        public IList<TransducerType> TransducerTypes
        {
            get => m_transducerTypes;
            set => SetProperty(value, ref m_transducerTypes);
        }

        #endregion

        /// <summary>
        /// Empties both tables and the transducer list, then rebuilds from the current DataSet.
        /// Update returns early while suppressed, so in that case the tables stay empty.
        /// </summary>
        public void Clear()
        {
            LoggingTables.Clear();
            TransducerTypes?.Clear();
            NstTable.Clear();
            Update();
        }
        /// <summary>
        /// Works out the frequencies, transducers and ear sides to show, splits them into groups
        /// according to the three IsSplitBy flags, and adds one table for each combination of
        /// groups. The collection is cleared first, so a missing data set leaves no tables.
        /// </summary>
        private void BuildTables()
        {
            // The using block disposes the suppression object on every exit path, including the
            // early return on a null data set.
            using (new SuppressCollectionNotifications(LoggingTables))
            {
                LoggingTables.Clear();

                if (DataSet == null)
                {
                    return;
                }

                // These four frequencies always appear unless a frequency filter replaces the
                // list. For example, points at 1000 and 3000 Hz give 500, 1000, 2000, 3000, 4000
                // after the sort below.
                List<int> allFrequencies = new List<int>(4)
                {
                    500,1000,2000,4000
                };
                List<TransducerType> allTransducers = new List<TransducerType>();

                List<Earside> allEarsides = new List<Earside>(2);

                // Column order follows the dual-graph setting: Left then Right by default, Right
                // then Left when it is switched. Distinct below keeps this first-seen order.
                if (!GeneralSettings.SwitchDualGraphs)
                {
                    allEarsides.Add(Earside.Left);
                    allEarsides.Add(Earside.Right);
                }
                else
                {
                    allEarsides.Add(Earside.Right);
                    allEarsides.Add(Earside.Left);
                }
                bool haveBinAC = false;
                bool haveBinBC = false;
                bool haveBinFF = false;

                foreach (var data in DataSet)
                {
                    if (data?.ExtraData is VRALogData logData)
                    {
                        // Copies the curve's keys onto its log data, so the IsDualSide check just
                        // below and later lookups by side and transducer see the curve's values.
                        logData.TransducerType = data.TransducerType;
                        logData.Earside = data.Earside;

                        // NST points are left out, so they add no frequency columns; they go to
                        // the separate NST table.
                        var frequencies = logData.Points.Where(p => !p.IsNst);
                        allFrequencies.AddRange(frequencies.Select(f => f.Frequency));
                        allTransducers.Add(logData.TransducerType);
                        if (logData.Earside.IsDualSide())
                        {
                            // Both is only added when some curve has dual-side log data; otherwise
                            // no binaural columns are considered.
                            allEarsides.Add(Earside.Both);
                        }
                    }
                }
                // Make sure something is in
                if (!allTransducers.Any())
                {
                    // With no log data at all, the default output's transducer is used, so at
                    // least one transducer column group exists.
                    allTransducers.Add(VRACommonSettings.DefaultOutputType.TransducerType());
                }

                allFrequencies = allFrequencies.Distinct().OrderBy(f => f).ToList();
                // Transducers are sorted by enum value; ear sides are not re-sorted, so the
                // dual-graph order from above is kept.
                allTransducers = allTransducers.Distinct().OrderBy(t => t).ToList();
                allEarsides = allEarsides.Distinct().ToList();

                // A non-empty filter fully replaces the list found in the data, including the four
                // default frequencies.
                if (FrequenciesFilter?.Any() == true)
                {
                    allFrequencies = FrequenciesFilter.OrderBy(x => x).ToList();
                }
                if (TransducersFilter?.Any() == true)
                {
                    allTransducers = TransducersFilter.OrderBy(x => x).ToList();
                }
                if (EarsFilter?.Any() == true)
                    allEarsides = EarsFilter.OrderBy(x => x, new EarsideComparer(GeneralSettings.SwitchDualGraphs)).ToList();
                


                // Setup the tables
                List<List<int>> tableFrequencies;

                // Unsplit means one group with every value; split means one single-value group for
                // each value. The table count is the product of the three group counts: for
                // example, five frequencies split, two transducers unsplit and three ear sides
                // split give 5 × 1 × 3 = 15 tables.
                if (!m_isSplitByFrequency)
                {
                    tableFrequencies = new List<List<int>>(1) {allFrequencies};
                }
                else
                {
                    tableFrequencies = allFrequencies.Select(f => new List<int> {f}).ToList();
                }
                List<List<TransducerType>> tableTransducerTypes;
                if (!m_isSplitByTransducer)
                {
                    tableTransducerTypes = new List<List<TransducerType>>(1) { allTransducers };
                }
                else
                {
                    tableTransducerTypes = allTransducers.Select(t => new List<TransducerType> { t }).ToList();
                }
                List<List<Earside>> tableEarsides;
                if (!m_isSplitByEarside)
                {
                    tableEarsides = new List<List<Earside>>(1) { allEarsides };
                }
                else
                {
                    tableEarsides = allEarsides.Select(e => new List<Earside> { e }).ToList();
                }

                // Builds one table from the cross product of its frequencies, transducers and ear
                // sides, or returns null when filtering leaves no columns; the caller skips null
                // tables.
                LoggingTableViewModel CreateTable(List<int> frequencies, List<TransducerType> transducers, List<Earside> earsides)
                {
                    // A table whose only ear side is dual keeps its columns even without binaural
                    // data, so splitting by ear side still shows a Both table.
                    bool isOnlyBoth = (earsides.Count == 1 && earsides[0].IsDualSide());
                    // Let each column decide to be hidden, or not, When not hidden, use it.
                    var columns = frequencies.SelectMany(f =>
                        transducers.SelectMany(t => earsides,
                            (t, e) => new { Frequency = f, Transducer = t, Earside = e }))
                        .Where(x => x.Earside.IsSingleSide() || isOnlyBoth || 
                        (x.Transducer.IsAC() && haveBinAC) || 
                        (x.Transducer.IsBC() && haveBinBC) || 
                        (x.Transducer.IsFF() && haveBinFF))
                        .Select(x => new LoggingColumnViewModel(this, x.Frequency, x.Earside, x.Transducer))
                        .ToList();
                    // The flags used in the filter above are read when the function runs, not when
                    // it is declared, so they must be set before the loop below calls it.
                    return columns.Any() ? new LoggingTableViewModel(this, columns) : null;
                }

                // Each flag is true only if a binaural curve for that transducer has at least one
                // point; dual-side columns for that transducer are kept only then.
                haveBinAC = GetLogData(Earside.Both, TransducerType.AC)?.Points?.Any() ?? false;
                haveBinBC = GetLogData(Earside.Both, TransducerType.Bone)?.Points?.Any() ?? false;
                haveBinFF = GetLogData(Earside.Both, TransducerType.FF)?.Points?.Any() ?? false;

                // Tables are added with frequency groups outermost and ear-side groups innermost,
                // which sets their display order.
                foreach (var tableFrequency in tableFrequencies)
                {
                    foreach (var tableTransducerType in tableTransducerTypes)
                    {
                        foreach (var tableEarside in tableEarsides)
                        {
                            var newTable = CreateTable(tableFrequency, tableTransducerType, tableEarside);
                            if (newTable != null)
                                LoggingTables.Add(newTable);
                        }
                    }
                }
            }
        }

        private LoggingTableViewModel FindTable(LoggingPointViewModel point)
        {
            return FindTable(point.Frequency, point.Earside, point.TransducerType);
        }
        /// <summary>
        /// Uses the table's own Equals overload for the three keys and returns the first match, or
        /// null.
        /// </summary>
        private LoggingTableViewModel FindTable(int frequency, Earside earside, TransducerType transducerType)
        {
            return LoggingTables.FirstOrDefault(t => t.Equals(frequency, earside, transducerType));
        }
        /// <summary>
        /// Updates a single table in place when possible. An NST point rebuilds the whole NST table
        /// from DataSet, so the point must already be in the data for it to appear. A point with no
        /// matching table, such as one at a new frequency, causes a full rebuild of the grid
        /// tables.
        /// </summary>
        public void AddLogPoint(LoggingPointViewModel point)
        {
            var f = FindTable(point);

            if (point.IsNst)
            {
                BuildNstTable();
            }
            else if (f != null)
            {
                f.AddLogPoint(point);
            }
            else
            {
                BuildTables();
            }
        }

        /// <summary>
        /// Returns false when no table holds the point's keys; otherwise returns the table's own
        /// result.
        /// </summary>
        public bool DeleteLastLogPoint(LoggingPointViewModel point)
        {
            var f = FindTable(point);
            if (f == null)
            {
                return false;
            }

            return f.DeleteLastLogPoint(point);
        }

        /// <summary>
        /// Without a matching table the grid is rebuilt from the data, so the replacement shows
        /// only if it is already in the data set.
        /// </summary>
        public void ReplaceLastLogPoint(LoggingPointViewModel point)
        {
            var f = FindTable(point);
            if (f != null)
            {
                f.ReplaceLastLogPoint(point);
            }
            else
            {
                BuildTables();
            }
        }

        /// <summary>
        /// Removes the most recent NST row and its point from the data, then recomputes the totals.
        /// </summary>
        public void DeleteLastNstPoint()
        {
            // Delete NST point
            if (!NstTable.Any())
            {
                return;
            }
            // Rows are numbered in CreatedTime order, so the last row is the newest valid NST
            // point.
            var last = NstTable.Last().VRAPoint;
            if (last == null)
            {
                return;
            }

            foreach (var curve in DataSet)
            {
                if (curve?.ExtraData is VRALogData logData && logData.Points != null)
                {
                    // Only the first equal point is removed, and the search stops at the first
                    // curve that has one.
                    var p = logData.Points.FirstOrDefault(x => object.Equals(x, last));
                    if (p != null)
                    {
                        logData.Points.Remove(p);
                        break;
                    }
                }
            }
            

            NstTable.Remove(NstTable.Last());
            UpdateNSTResults();
        }


        /// <summary>
        /// Collects every valid NST point from every curve, sorts them by creation time and numbers
        /// them from 1. The totals are zeroed first, so an empty or null data set leaves zeros.
        /// </summary>
        private void BuildNstTable()
        {
            using (new SuppressCollectionNotifications(NstTable))
            {
                NstTable.Clear();
                NstTotalX = 0;
                NstXPct = 0.0;
                if (DataSet == null)
                {
                    return;
                }

                List<VRAPoint> nstPoints = null;
                foreach (var d in DataSet)
                {
                    if (d?.ExtraData is VRALogData logData && logData.Points != null)
                    {
                        // Invalid results are left out here, so they are neither shown nor counted
                        // in the percentage.
                        var points = logData.Points.Where(p => p.Result.IsTestValid() && p.IsNst);
                        if (points.Any())
                        {
                            // The list is created only when a point is found, so null below means
                            // no valid NST points anywhere.
                            if (nstPoints == null)
                            {
                                nstPoints = new List<VRAPoint>();
                            }

                            nstPoints.AddRange(points);
                        }
                    }
                }

                if (nstPoints == null)
                {
                    return;
                }

                // OrderBy is stable, so points with the same time keep their curve order.
                var sortedNstPoints = nstPoints.OrderBy(p => p.CreatedTime);
                int nstIndex = 0;
                foreach (var p in sortedNstPoints)
                {
                    // The pre-increment numbers the rows 1, 2, 3 and so on.
                    NstTable.Add(new LoggingNstViewModel(++nstIndex, p));
                }

                UpdateNSTResults();
            }
        }

        /// <summary>
        /// Recomputes the count and response percentage from the rows. For example, 4 rows with 3
        /// responses give NstTotalX 4 and NstXPct 3 / 4.0 × 100 = 75.0; with no rows both are zero,
        /// which avoids a division by zero.
        /// </summary>
        private void UpdateNSTResults()
        {
            if (!NstTable.Any())
            {
                NstTotalX = 0;
                NstXPct = 0;
            }
            else
            {
                NstTotalX = NstTable.Count;

                int totalResponse = NstTable.Count(p => p.Result.IsResponse());

                // The cast to double keeps integer division from truncating the result to 0 or
                // 100.
                NstXPct = totalResponse / (double)NstTotalX * 100.0;
            }
        }


        /// <summary>
        /// The single rebuild entry point. While suppressed it does nothing; the final
        /// Suppress(false) with updateOnRelease catches up.
        /// </summary>
        public void Update()
        {
            if (IsSuppressed)
                return;

            BuildTables();
            BuildNstTable();
        }
        #region Event handlers

        private void OnVRATestViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof gives "DataSet", the name the test view model raises for its data set.
            if (e.PropertyName == nameof(m_testViewModel.DataSet))
            {
                Update();
            }
        }

        private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VROASettings.LoggingWindowSoftwareRendering))
            {
                // WindowRenderMode is computed from this setting, so its change has to be raised
                // here for bindings to read it again.
                OnPropertyChanged(nameof(WindowRenderMode));
            }
        }
        #endregion
        public VROASettings VROASettings { get; }

        public VRACommonSettings VRACommonSettings { get; }

        /// <summary>
        /// One numbered row of the NST table, wrapping a point.
        /// </summary>
        public class LoggingNstViewModel
        {
            public LoggingNstViewModel(int index, VRAPoint vraPoint)
            {
                Index = index;
                VRAPoint = vraPoint;
            }

            public int Index { get; }

            public VRAPoint VRAPoint { get; }

            /// <summary>
            /// Read from the point each time, so this is not a stored copy.
            /// </summary>
            public VRAResult Result => VRAPoint.Result;
        }
        /// <summary>
        /// Gets the render mode.
        /// </summary>
        /// <value>
        /// The render mode.
        /// </value>
        public RenderMode WindowRenderMode => VROASettings.LoggingWindowSoftwareRendering ? RenderMode.SoftwareOnly : RenderMode.Default;
        #region IWindow implementation
        /// <summary>
        /// The window type the host opens for this view model.
        /// </summary>
        public Type WindowsType => typeof(VRALoggingTableWindow);
        #endregion
        #region ISuppressable

        /// <summary>
        /// Nesting depth of Suppress calls; updates are blocked while it is above zero.
        /// </summary>
        private int m_suppressDepth;

        /// <summary>
        /// Calls nest: Suppress(true) twice then Suppress(false) once leaves updates blocked, and
        /// the second release calls OnUnsuppressed. A release at depth zero is ignored, so the
        /// count never goes negative. With updateOnRelease false, the final release skips the
        /// rebuild.
        /// </summary>
        public void Suppress(bool suppress, bool updateOnRelease = true)
        {
            if (suppress)
            {
                m_suppressDepth++;
            }
            else if (m_suppressDepth > 0)
            {
                m_suppressDepth--;
                if (m_suppressDepth == 0 && updateOnRelease)
                {
                    OnUnsuppressed();
                }
            }
        }

        public bool IsSuppressed => m_suppressDepth > 0;

        /// <summary>
        /// Catches up on all the changes skipped while suppressed with one full rebuild.
        /// </summary>
        public void OnUnsuppressed()
        {
            Update();
        }
        #endregion

        /// <summary>
        /// Removes both handlers added by the constructors. The settings object and the test view
        /// model hold references to this instance through their events until these handlers are
        /// removed.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_testViewModel != null)
                m_testViewModel.PropertyChanged -= OnVRATestViewModelPropertyChanged;
            if (VROASettings != null)
                VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;

        }
    }
}
