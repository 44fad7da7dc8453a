/*
 * Code-behind for the MHA gain graph. StaticEarside decides which ear curves are shown and raises
 * change events for itself and both visibility flags, so bindings refresh together. A mouse press
 * is converted from pixels to graph coordinates. A left click stores a point for the ear and a
 * right click deletes one. A fixed Left or Right side is used as that ear; otherwise the view
 * model's current ear is used. Nothing happens unless the DataContext is an MhaGraphViewModel.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

using Common.Interfaces.Enums;

using Modules.HlsMhaModule.ViewModels.Mha;

namespace Modules.HlsMhaModule.Views.Mha
{
    /// <summary>
    /// Interaction logic for Mha equalization graph.
    /// </summary>
    public partial class MhaGainGraph : UserControl, INotifyPropertyChanged
    {
        private Earside m_earside = Earside.None;

        public MhaGainGraph()
        {
            InitializeComponent();
        }

        public Earside StaticEarside
        {
            get => m_earside;
            set
            {
                // No events are raised when the value is unchanged.
                if (m_earside == value)
                {
                    return;
                }

                m_earside = value;
                OnPropertyChanged(nameof(StaticEarside));
                OnPropertyChanged(nameof(IsLeftShown));
                OnPropertyChanged(nameof(IsRightShown));
            }
        }

        /// <summary>
        /// Both shows both sides, and None shows neither.
        /// </summary>
        public bool IsLeftShown => StaticEarside == Earside.Left || StaticEarside == Earside.Both;

        public bool IsRightShown => StaticEarside == Earside.Right || StaticEarside == Earside.Both;

        /// <summary>
        /// A click sets the point under the mouse on the curve of this graph's ear (of the ear being
        /// edited where both are shown); a right click deletes it.
        /// </summary>
        private void OnGraphMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is MhaGraphViewModel viewModel))
            {
                return;
            }

            var point = Graph.FromPixel(e.GetPosition(Graph), Graph.RenderSize);
            // Both or None defers to the view model's currently edited ear.
            var earside = StaticEarside == Earside.Left || StaticEarside == Earside.Right ? StaticEarside : viewModel.CurrentEarside;
            // Buttons other than left and right are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                viewModel.StorePoint(point, earside);
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                viewModel.DeletePoint(point, earside);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
