/*
 * Code-behind for a user control. The context overload sets DataContext before
 * InitializeComponent, so bindings in the loaded XAML resolve against that context from the start.
 */
using Cores.Compliance.Aud;
using Common.Interfaces.Configuration;
using Common.SybeVel.Controls;

using Common.SuiteTools;
using System.Windows;
using System.Windows.Controls;

namespace Cores.Compliance.Views
{
    /// <summary>
    /// Interaction logic for ComplianceView.xaml
    /// </summary>
    public partial class ComplianceView : System.Windows.Controls.UserControl
    {
        public ComplianceView()
        {
            InitializeComponent();
        }

        public ComplianceView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
