/*
 * Defines a print element for the VROA group, named "Logging Legend", with a fixed default size;
 * loading it builds its view and, only when not printing, an empty settings view.
 */
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Modules.VROAModule.Print.Views;
using Common.Print.Views.Standard;

namespace Modules.VROAModule.ViewModels
{
    public class PrintLoggingLegendViewModel : PrintElementViewModel
    {
        public PrintLoggingLegendViewModel()
        {
            Name = "Logging Legend";
            GroupId = PrintElementGroupId.VROA;
            StatusText = Name;

        }

        /// <summary>
        /// Default size is 55 high by 680 wide.
        /// </summary>
        public override double? DefaultHeight
        {
            get
            {
                return 55;
            }
        }

        public override double? DefaultWidth
        {
            get 
            {
                return 680;
            }
        }

        /// <summary>
        /// Calls base.Load first, then builds the view, and returns true on every path.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            Content = new PrintLoggingLegendView(this);

            if (Content != null)
            {
                // A settings view is attached only when not printing.
                if (!printing)
                {
                    SettingsView = new EmptyElementSettingsView(this);
                }
                return true;
            }

            return true;
        }

    }

}
