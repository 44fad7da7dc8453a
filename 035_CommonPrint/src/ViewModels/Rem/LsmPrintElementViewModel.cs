/*
 * Print element for a live speech map graph with legend. The constructor passes true for LSM
 * support, sets the test id and allows the MPO toggle. UpdateGraphView creates the
 * RemGraphViewModel lazily in SPL units, then on each call refreshes the ear side and the speech
 * banana transform. It builds the view content once unless forced. Clone creates the runtime type,
 * so subclasses clone as themselves.
 */
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.Views;
using Common.Print.Views.Rem;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LsmPrintElementViewModel : BaseRemPrintElementViewModel
    {
        public LsmPrintElementViewModel() : base(true)
        {
            Name = PrintModuleResources.REMLsmGraphAndLegendHeader;
            m_testId = TestId.LiveSpeechMap;
            UseShowMpo = true;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;
        public override double? DefaultHeight => 540;
        protected override int DefaultLevelStart => 20;
        protected override bool IsGainCurveType => false;

        protected override void UpdateGraphView(bool force = false)
        {
            // The graph model is created only once, so StartY and RangeY are fixed at creation and
            // later level changes do not reach an existing graph.
            if (RemGraphViewModel == null)
                RemGraphViewModel = new RemGraphViewModel(Earside, this, null, null, RemSettings, AudSettings, true)
                {
                    IsPrinting = true,
                    StartY = DefaultLevelStart,
                    RangeY = DefaultLevelRange
                };
            // These are set on every call so that a changed ear side or transform reaches an
            // existing graph.
            RemGraphViewModel.Earside = Earside;
            RemGraphViewModel.CurveTypeUnits = RemCurveType.Spl;
            RemGraphViewModel.SpeechBananaTransform = m_speechBananaTransform;

            if (Content == null || force)
                Content = new PrintRemGraphnLegendView(this);
        }

        protected override Control CreateSettingsView()
        {
            return new LsmGraphPrintSettingsView(this);
        }

        public override bool Load(bool printing)
        {
            // This adds nothing to the base Load.
            return base.Load(printing);
        }

        public override object Clone()
        {
            // GetType() needs a public parameterless constructor on each subclass, such as
            // LsmMpoPrintElementViewModel, so that CreateInstance can build it.
            var c = (LsmPrintElementViewModel)System.Activator.CreateInstance(GetType());
            CloneTo(c);
            return c;
        }
    }
}
