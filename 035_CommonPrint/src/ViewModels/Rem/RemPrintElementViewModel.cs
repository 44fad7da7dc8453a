using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.Views.Rem;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
    /// <summary>
    /// The REM graph and legend element: the curves of one REM test (aided response until chosen
    /// otherwise) in the chosen curve type, with targets and audiograms, as the LSM element shows
    /// its test.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RemPrintElementViewModel : BaseRemPrintElementViewModel
    {
        public RemPrintElementViewModel() : base(false)
        {
            Name = PrintModuleResources.REMGraphAndLegendHeader;
        }

        /// <summary>Gain curves start the level axis at -20, since gain can be negative</summary>
        protected override int DefaultLevelStart => IsGainCurveType ? -20 : 20;
        protected override bool IsGainCurveType => RemCurveType.IsGain();

        protected override void UpdateGraphView(bool force = false)
        {
            if (RemGraphViewModel == null)
                RemGraphViewModel = new RemGraphViewModel(Earside, this, null, null, RemSettings, AudSettings, true)
                {
                    StartY = DefaultLevelStart,
                    RangeY = DefaultLevelRange
                };
            RemGraphViewModel.Earside = Earside;
            RemGraphViewModel.CurveTypeUnits = RemCurveType;
            RemGraphViewModel.SpeechBananaTransform = m_speechBananaTransform;

            if (Content == null || force)
                Content = new PrintRemGraphnLegendView(this);
        }

        protected override Control CreateSettingsView()
        {
            return new RemResultDataPointsPrintSettingsView(this);
        }

        public override object Clone()
        {
            var c = (RemPrintElementViewModel)System.Activator.CreateInstance(GetType());
            CloneTo(c);
            return c;
        }
    }
}
