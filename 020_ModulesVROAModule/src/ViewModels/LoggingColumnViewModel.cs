/*
 * Builds and edits one column of the logging grid: the cells for a single frequency, ear side and
 * transducer type, one cell per rounded level. Points arrive through Build or AddLogPoint, and
 * each point either opens a new row in every cell or fills the current row. m_lastResult carries
 * the previous point between calls, and that drives the row decision. DeleteLastPoint and
 * UpdateLastPoint change the newest entries, write through to the owner's log data, and then
 * recompute MinimumResult.
 */
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modules.VROAModule.ViewModels
{
    public class LoggingColumnViewModel : PropertyChangeHelper
    {
        #region Private fields

        /// <summary>
        /// Owner that supplies the log data; DeleteLastPoint removes points from that data as well
        /// as from the cells.
        /// </summary>
        private readonly VRALoggingViewModel m_loggingVm;
        private readonly ObservableCollection<LoggingCellViewModel> m_cells = new ObservableCollection<LoggingCellViewModel>();
        /// <summary>
        /// Level and result of the most recently added or updated point. AddLogPoint compares the
        /// next point against it to decide whether a new row starts; null means the next point
        /// always starts a row.
        /// </summary>
        private (double, VRAResult)? m_lastResult;
        #endregion

        public int Frequency { get; }

        public Earside Earside { get; }

        public TransducerType TransducerType { get; }

        public ObservableCollection<LoggingCellViewModel> Cells => m_cells;

        private double? minimalResult;
        /// <summary>
        /// Lowest level with a response. AddLogPoint lowers it as points arrive; UpdateMinResult
        /// recomputes it from scratch.
        /// </summary>
        public double? MinimumResult
        {
            get => minimalResult;
            set => SetProperty(value, ref minimalResult, nameof(MinimumResult));
        }

        public LoggingColumnViewModel(VRALoggingViewModel loggingVm, int frequency, Earside earside, TransducerType transducerType)
        {
            m_loggingVm = loggingVm;
            Frequency = frequency;
            Earside = earside;
            TransducerType = transducerType;
        }

        public void Clear()
        {
            m_cells.Clear();
            m_lastResult = null;
        }

        public bool HasResults => Cells.Any() && Cells.FirstOrDefault(c => c.HasResults) is LoggingCellViewModel;
        public bool HasAny => Cells.Any(c => c.VRAResults.Any());

        /// <summary>
        /// Matches on rounded levels, so 39.6 and 40.2 both find the cell for 40.
        /// </summary>
        public LoggingCellViewModel FindCell(double level)
        {
            var l = Math.Round(level);
            return m_cells.FirstOrDefault(c => l == Math.Round(c.Level));
        }

        /// <summary>
        /// The new cell is sized to the first cell's result count so that every cell holds the same
        /// number of rows. AddSorted places the cell by the collection's ordering instead of
        /// appending it.
        /// </summary>
        public LoggingCellViewModel AddCell(double level)
        {
            var first = m_cells.FirstOrDefault();
            var cell = new LoggingCellViewModel(this, level);
            if (first is not null)
                cell.Resize(first.VRAResults.Count);
            m_cells.AddSorted(cell);
            return cell;
        }

        /// <summary>
        /// Compares levels exactly, unlike FindCell, so a cell is added only when no cell has this
        /// precise level.
        /// </summary>
        public void EnsureCells(double level)
        {
            if (m_cells.Any(c => c.Level == level) is false)
                AddCell(level);
        }

        public void EnsureCells(IEnumerable<double> levels)
        {
            foreach (var level in levels)
            {
                if (m_cells.Any(c => c.Level == level) is false)
                    AddCell(level);
            }
        }


        public void Build(IEnumerable<VRAPoint> points)
        {
            m_cells.Clear();
            m_lastResult = null;
            BuildCells(points);
            UpdateMinResult();
        }

        /// <summary>
        /// Creates the given levels first, so the column has rows for levels without points; the
        /// table passes one shared level list to every column.
        /// </summary>
        public void Build(IEnumerable<double> levels, IEnumerable<VRAPoint> points)
        {
            m_cells.Clear();
            m_lastResult = null;
            foreach (var level in levels)
                AddCell(level);
            BuildCells(points);
            UpdateMinResult();
        }

        public void BuildCells(IEnumerable<VRAPoint> points)
        {
            if (points is null)
                return;

            foreach (var point in points)
                AddLogPoint(point);
        }

        /// <summary>
        /// A new row starts when the column is empty, when there is no previous result, when the
        /// previous point was a no-response, or when the level did not go down. For example, after
        /// a response at 40, a point at 30 fills the same row, while a point at 50 opens a new one.
        /// For a new row, every cell first gets an empty slot, then the target cell receives the
        /// point.
        /// </summary>
        public void AddLogPoint(VRAPoint point)
        {
            var level = (int)Math.Round(point.Level);

            var replaceRow = HasAny is false ||
                             !m_lastResult.HasValue ||
                             m_lastResult.Value.Item2.IsNoResponse() ||
                             point.Level >= m_lastResult.Value.Item1;

            m_lastResult = (point.Level, point.Result);
            var cell = FindCell(level);
            if (cell is null)
                cell = AddCell(level);

            if (replaceRow)
            {
                // blijkbaar een nieuwe rij
                foreach (var c in Cells)
                    c.AddPoint(null);
            }

            cell.SetPoint(point);

            // The minimum moves only downward here; for example, responses at 40 then 30 give 30.
            if (point.Result.IsResponse() && (!MinimumResult.HasValue || MinimumResult.Value > point.Level))
                MinimumResult = point.Level;
        }

        /// <summary>
        /// Replaces the point in the cell at the point's level, makes it the reference for the next
        /// row decision, and rescans for the minimum.
        /// </summary>
        public void UpdateLastPoint(VRAPoint point)
        {
            if (point is null)
                return; // Er is niets te doen

            FindCell(point.Level)?.SetPoint(point);
            m_lastResult = (point.Level, point.Result);
            UpdateMinResult();
        }

        /// <summary>
        /// Takes the final row entry of each cell and keeps only scored points, newest first by
        /// CreatedTime. The query is lazy, so every enumeration reads the cells as they are at that
        /// moment.
        /// </summary>
        private IEnumerable<VRAPoint> EnumerateLastPoints() => 
            Cells
           .Select(c => c.VRAResults.LastOrDefault()?.Point)
           .Where(p => p is not null && p.Result.IsScored())
           .OrderByDescending(p => p.CreatedTime);

        /// <summary>
        /// Removes the newest scored point, which may belong to a different cell than the current
        /// one. It returns that point, or null when there is none or when it is missing from the
        /// owner's log data.
        /// </summary>
        public VRAPoint DeleteLastPoint()
        {
            // Er kan zijn dat de huidige niet de meest recente is
            var points = EnumerateLastPoints();
            var lastPoint = points.FirstOrDefault();

            if (lastPoint is null)
                return null;

            var point = lastPoint;

            if (m_loggingVm.GetLogData(this)?.Points?.Remove(point) is true)
            {
                // dit is de laatste
                // er zijn geen extra punten bijgeplaatst
                // dan dus verschuiven; we geven de eerste resultaten kreeg door een extra te plaatsen
                if (points.Count() == 1)
                {
                    foreach (var cell in Cells)
                        cell.VRAResults.RemoveAt(cell.VRAResults.Count - 1);
                }
                else
                {
                    // in dit geval de punten compenseren
                    var cell = FindCell(point.Level);
                    cell.SetPoint(null);
                }

                lastPoint = EnumerateLastPoints().FirstOrDefault();
                // The next newest scored point becomes the reference for the row decision, or none
                // if no scored point is left.
                m_lastResult = lastPoint is null ? null : (lastPoint.Level, lastPoint.Result);

                UpdateMinResult();
                return point;
            }

            return null;
        }

        /// <summary>
        /// Sets the minimum to the level of the first cell, in collection order, that has any
        /// response, or to null when no cell has one.
        /// </summary>
        private void UpdateMinResult()
        {
            foreach (var cell in Cells)
            {
                if (cell.VRAResults.Any(r => r.Result.IsResponse()))
                {
                    MinimumResult = cell.Level;
                    return;
                }
            }
            MinimumResult = null;
        }

        public bool Equals(int frequency, Earside earside, TransducerType transducerType) =>
            frequency == Frequency && earside == Earside && transducerType == TransducerType;

        public string Label => EnumLocalizationConverter.Convert(TransducerType, "short") + "-" +
                               EnumLocalizationConverter.Convert(Earside, "short");

    }
}
