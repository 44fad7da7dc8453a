/*
 * Holds one screening grid cell: its frequency, whether it is hidden, selected or freehand, and a
 * short Label derived from these. Changing Frequency or IsHidden also raises change notices for
 * Label, and IsHidden for IsSelected, so bound views refresh the cell text.
 */
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Matrix Cell
    /// </summary>
    public class ScreeningMatrixCell : PropertyChangeHelper
    {
        /// <summary>
        /// Index of the permutation row that filled this cell, or -1 before any fill; the screening
        /// control compares it with a new random draw to avoid repeating a row.
        /// </summary>
        internal int SeqIndex { get; set; } = -1;

        private int _frequency;
        public int Frequency
        {
            get { return _frequency; }
            set { if (SetProperty(value, ref _frequency)) { OnPropertyChanged(nameof(Label)); } }
        }

        private bool _isHidden;
        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                if (SetProperty(value, ref _isHidden))
                {
                    OnPropertyChanged(nameof(Label), nameof(IsSelected));
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(value, ref _isSelected); }
        }

        public bool IsFreehand { get; set; }

        /// <summary>
        /// Freehand cells show the kilo-converted frequency; otherwise a hidden cell shows "?", a
        /// zero (no-sound) cell shows "N", and any other value shows whole kilohertz by integer
        /// division, e.g. 4000 gives "4" and 1000 gives "1".
        /// </summary>
        public string Label => IsFreehand ? KiloValueConverter.Convert(Frequency, 1000d, false) : IsHidden ? "?" : Frequency == 0 ? "N" : (Frequency / 1000).ToString();
    }
}
