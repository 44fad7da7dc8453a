/*
 * Code-behind for the test and response side panel, with two bindable flags, TestButton and
 * PatientResponse. Unlike its sibling panels, it has no constructor that takes a context, so its
 * DataContext must come from outside.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRATestAndResponseView
    {
        public VRATestAndResponseView() { InitializeComponent(); }

        public bool TestButton { get => (bool)GetValue (TestButtonProperty);
            set => SetValue (TestButtonProperty, value); }

        /// <summary>
        /// Registered without metadata, so TestButton defaults to false.
        /// </summary>
        static readonly DependencyProperty TestButtonProperty = DependencyProperty.Register("TestButton", typeof(bool), typeof(VRATestAndResponseView)) ;

        public bool PatientResponse { get => (bool)GetValue (PatientResponseProperty);
            set => SetValue (PatientResponseProperty, value); }

        /// <summary>
        /// Registered without metadata, so PatientResponse defaults to false.
        /// </summary>
        static readonly DependencyProperty PatientResponseProperty = DependencyProperty.Register("PatientResponse", typeof(bool), typeof(VRATestAndResponseView)) ;
    }
}
