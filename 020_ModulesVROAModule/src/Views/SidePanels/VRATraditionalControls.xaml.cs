/*
 * Code-behind for the traditional VRA controls panel, built either with no data context or with
 * one supplied by the caller.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRATraditionalControls : UserControl
    {
        public VRATraditionalControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public VRATraditionalControls() { InitializeComponent(); }
    }
}
