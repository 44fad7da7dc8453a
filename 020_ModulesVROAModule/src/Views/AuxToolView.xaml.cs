/*
 * Code-behind for a user control holding a margin and border thickness fixed at construction.
 */
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for AuxToolView.xaml
    /// </summary>
    public partial class AuxToolView : UserControl
    {
        public AuxToolView()
            : this(null, false)
        {
        }

        public AuxToolView(object context, bool noBorder = false)
        {
            DataContext = context;

            // noBorder zeroes the right side, leaving only the left 10-unit gap and 1-unit line.
            if (noBorder)
            {
                ToolMargin = new Thickness(10, 0, 0, 0);
                ToolBorder = new Thickness(1, 0, 0, 0);
            }
            else
            {
                ToolMargin = new Thickness(10, 0, 10, 0);
                ToolBorder = new Thickness(1, 0, 1, 0);
            }
            // The get-only thicknesses are set first so the markup reads their final values.
            InitializeComponent();
        }

        public Thickness ToolMargin { get; }

        public Thickness ToolBorder { get; }
    }
}
