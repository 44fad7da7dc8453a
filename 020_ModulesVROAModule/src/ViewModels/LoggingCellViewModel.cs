/*
 * Holds the logged VRA results for one level within a column, and takes ear side, frequency and
 * transducer from that column. Each result sits in a ResultPoint slot. Slots can be appended,
 * padded with empty ones, or have the last one replaced, so that all cells can keep an equal slot
 * count. Cells sort by Level, and Equals matches them to a column's keys.
 */
using System;
using System.Linq;
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    public class LoggingCellViewModel : PropertyChangeHelper, IComparable<LoggingCellViewModel>
    {
        public class ResultPoint : PropertyChangeHelper
        {
            #region Fields

            private VRAPoint m_point;

            #endregion Fields

            #region Constructors

            public ResultPoint(VRAPoint point)
            { Point = point; }

            #endregion Constructors

            #region Properties

            public VRAPoint Point
            {
                get { return m_point; }
                // Passes a callback to SetProperty that raises a change for Result, so bindings to
                // Result refresh when the point is swapped.
                set { SetProperty(value, ref m_point, () => OnPropertyChanged("Result")); }
            }

            public VRAResult Result
            {
                // A slot whose Point is null, such as one added by Resize, reports Undefined.
                get { return Point?.Result ?? VRAResult.Undefined; }
            }

            #endregion Properties
        }

        #region Fields

        private readonly LoggingColumnViewModel m_column;
        private readonly ObservableCollection<ResultPoint> m_vraResults = new ObservableCollection<ResultPoint>();

        #endregion Fields

        #region Constructors

        public LoggingCellViewModel(LoggingColumnViewModel column, double level)
        {
            m_column = column;
            Level = level;
        }

        #endregion Constructors

        #region Properties

        public double Level { get; }

        public Earside Earside { get { return m_column.Earside; } }

        public int Frequency { get { return m_column.Frequency; } }

        public TransducerType TransducerType { get { return m_column.TransducerType; } }

        public ObservableCollection<ResultPoint> VRAResults { get { return m_vraResults; } }

        public bool HasResults
        {
            // Counts only scored results, so a cell with slots but no scored point reports false.
            get { return m_vraResults.Any(p => p.Result.IsScored()); }
        }

        #endregion Properties

        #region Methods

        public void AddPoint(VRAPoint point)
        {
            m_vraResults.Add(new ResultPoint(point));
        }

        public void AddPoint(LoggingPointViewModel point)
        {
            AddPoint(point.VRAPoint);
        }

        public void SetPoint(VRAPoint point)
        {
            // Overwrites the newest slot instead of appending. The cell needs at least one slot,
            // or the index is -1.
            m_vraResults[m_vraResults.Count - 1].Point = point;
        }

        public void Clear()
        {
            m_vraResults.Clear();
        }

        public void Resize(int count)
        {
            // Only grows the list. With 2 slots, Resize(5) adds 3 empty slots, and Resize(1) adds
            // none.
            int addCount = count - m_vraResults.Count;
            for(int i = 0; i < addCount; i++)
                m_vraResults.Add(new ResultPoint(null));
        }

        public int CompareTo(LoggingCellViewModel cell)
        {
            // Orders cells by ascending Level. The argument must not be null.
            return Level.CompareTo(cell.Level);
        }

        public bool Equals(int frequency, Earside earside, TransducerType transducerType)
        {
            return frequency == Frequency && earside == Earside && transducerType == TransducerType;
        }

        #endregion Methods
    }
}
