/*
 * Arranges logging columns into a table whose rows are shared levels. BuildTable gathers every
 * level from the parent's log data, optionally adds default levels, and builds each column over
 * the same sorted level list. The column's chronologically ordered points then fill it, and the
 * columns are grouped by frequency. Later single-point additions, deletions and replacements are
 * routed to the column that matches the point's frequency, ear side and transducer type.
 */
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modules.VROAModule.ViewModels
{
    public class LoggingTableViewModel : PropertyChangeHelper
    {
        #region Private fields
        private readonly VRALoggingViewModel m_parent;
        /// <summary>
        /// Default levels 0, 10, and so on up to 90, which give rows even when no points exist.
        /// </summary>
        private readonly List<double> m_defaultLevels = Enumerable.Range(0, 10).Select(x=>x*10.0).ToList();
        #endregion

        #region Constructor
        /// <summary>
        /// The columns must be non-empty, because BuildTable reads Columns.First() for the level
        /// list.
        /// </summary>
        public LoggingTableViewModel(VRALoggingViewModel parent, IList<LoggingColumnViewModel> columns)
        {
            m_parent = parent;
            Columns = columns;
            Frequencies = columns.Select(c => c.Frequency).Distinct().ToList();

            BuildTable();
        }
        #endregion

        #region Properties

        public IList<int> Frequencies { get; }
        public IList<LoggingColumnViewModel> Columns { get; set; }

        public IEnumerable<IGrouping<int, LoggingColumnViewModel>> FrequencyColumns { get; set; }
        public IObservableCollection<int> Levels { get; private set; }


        #endregion

        #region Private methods
        private VRALogData GetLogData(Earside e, TransducerType t) => m_parent.GetLogData(e, t);

        /// <summary>
        /// No-sound-trial points are left out of the grid. The result is null when there is no log
        /// data for this ear side and transducer type.
        /// </summary>
        private IEnumerable<VRAPoint> GetColumnPoints(int f, Earside e, TransducerType t) =>
            GetLogData(e, t)?.Points?.Where(p => p.Frequency == f && p.IsNst is false);

        private IEnumerable<VRAPoint> GetColumnPoints(LoggingColumnViewModel c) =>
            GetColumnPoints(c.Frequency, c.Earside, c.TransducerType);

        private void BuildTable()
        {
            var levels = new List<double>();
            foreach (var column in Columns)
            {
                var points = GetLogData(column.Earside, column.TransducerType)?.Points?
                                  .Where(p => Frequencies.Contains(p.Frequency))
                                  .Select(p => p.Level);
                if (points is not null)
                    levels.AddRange(points);
            }

            // The default levels are left out when the parent hides empty cells, or while Ctrl is
            // held during the build.
            if(!m_parent.HideEmptyCells && !KeyboardHelper.IsCtrlDown)
                levels.AddRange(m_defaultLevels);

            // Every column gets this same deduplicated, ascending list, so all columns have a cell
            // at each level before any points are placed.
            levels = levels.Distinct().OrderBy(l => l).ToList();
            foreach (var column in Columns)
                column.Build(levels, GetColumnPoints(column)?.OrderBy(c => c.CreatedTime));

            FrequencyColumns = Columns.GroupBy(c => c.Frequency);

            // Row headers follow the first column's cells as rounded integers, which relies on
            // every column having the same levels.
            Levels = new ConverterObservableCollection<LoggingCellViewModel, int>(Columns.First().Cells, c => (int)Math.Round(c.Level));
        }
        #endregion

        #region public methods
        public void AddLogPoint(LoggingPointViewModel point) =>
            AddLogPoint(point.VRAPoint, point.Earside, point.TransducerType);

        /// <summary>
        /// The column is expected to exist for the point's key. If the column gains a cell, every
        /// column is given a cell at that level so the rows stay aligned.
        /// </summary>
        public void AddLogPoint(VRAPoint point, Earside earside, TransducerType transducerType)
        {
            var column = Columns.FirstOrDefault(c => c.Equals(point.Frequency, earside, transducerType));
            var count = column.Cells.Count;
            column.AddLogPoint(point);
            if (count != column.Cells.Count)
            {
                // er is een rij bijgekomen: alle columns tot het einde bijwerken
                foreach (var c in Columns)
                    c.EnsureCells(point.Level);
            }
        }

        /// <summary>
        /// Returns true once the matching column has a cell at exactly this level, whatever
        /// DeleteLastPoint then returns. The point actually deleted is that column's newest scored
        /// point.
        /// </summary>
        public bool DeleteLastLogPoint(LoggingPointViewModel point)
        {
            var col = Columns.FirstOrDefault(c => c.Equals(point.Frequency, point.Earside, point.TransducerType));

            var cell = col?.Cells.FirstOrDefault(c => c.Level == point.Level);
            if (cell is not null)
            {
                col.DeleteLastPoint();
                return true;
            }

            return false;
        }

        public void ReplaceLastLogPoint(LoggingPointViewModel point)
        {
            var col = Columns.FirstOrDefault(c => c.Equals(point.Frequency, point.Earside, point.TransducerType));
            col.UpdateLastPoint(point.VRAPoint);
        }

        public bool Equals(int frequency, Earside earside, TransducerType transducerType) => Columns.Any(c => c.Equals(frequency, earside, transducerType));
        #endregion
    }
}
