/*
 * Graph of one ear for the percentile analysis: it passes the ear, data, ear controller, REM and
 * audiometry settings on to the REM graph base, with null as its fourth argument, and keeps the
 * LSM settings as a get-only property of its own.
 */
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Rem;

namespace Common.SelviTixUiElements.Module.ViewModels.Percentile
{
    /// <summary>The graph of one ear of the percentile analysis.</summary>
    public class PercentileGraphViewModel : BaseRemGraphViewModel
    {
        public PercentileGraphViewModel(Earside earside, IRemDataViewModel dataViewModel, RemSettings remSettings, LsmSettings lsmSettings,
                                        AudSettings audSettings, IEarsideController earsideController)
            : base(earside, dataViewModel, earsideController, null, remSettings, audSettings)
        {
            LsmSettings = lsmSettings;
        }

        public LsmSettings LsmSettings { get; }
    }
}
