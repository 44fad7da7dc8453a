/*
 * LSM graph element with MPO display turned on and its own header name, and all other behaviour
 * comes from the base.
 */
using Common.Localization.Properties;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Rem
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LsmMpoPrintElementViewModel : LsmPrintElementViewModel
    {
        public LsmMpoPrintElementViewModel()
        {
            Name = PrintModuleResources.LsmMpoGraphAndLegendHeader;
            ShowMpo = true;
        }
    }
}
