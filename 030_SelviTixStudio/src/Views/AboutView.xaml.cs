/*
 * Code-behind for a view; the second constructor sets DataContext before InitializeComponent, so
 * bindings resolve against the given context from the start.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
   /// <summary>
   /// Interaction logic for AboutView.xaml
   /// </summary>
   public partial class AboutView : UserControl
   {
      public AboutView()
      {
         InitializeComponent();
      }

      public AboutView(object context)
      {
         DataContext = context;
         InitializeComponent();
      }
   }
}
