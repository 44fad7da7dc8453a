/*
 * REM graph element with MPO display turned on and its own header name, and all other behaviour
 * comes from RemPrintElementViewModel.
 */
using Common.Localization.Properties;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Rem
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RemMpoPrintElementViewModel : RemPrintElementViewModel
    {
        public RemMpoPrintElementViewModel()
        {
            Name = PrintModuleResources.RemMpoGraphAndLegendHeader;
            ShowMpo = true;
        }
    }
}
