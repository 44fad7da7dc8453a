using Common.Data.Rem.Common;
using Common.Interfaces.Enums;
using Modules.HitModule.ViewModels.Tests;
using Modules.RemModule.ViewModels;

namespace Modules.HitModule.ViewModels.Fitting
{
    partial class HitFittingTestViewModel : IRecdAudioGataViewModel, IReurAudioGataViewModel
    {
        /// <summary>
        /// The client's REUR of the ear from the stored REM sessions, cached per ear until
        /// Activate or OnDataUpdated clears it; null when none was measured.
        /// </summary>
        public RemCurveData GetReurCurveData(Earside earside)
        {
            var earsideIndex = earside.Index();
            return m_reurCurveData[earsideIndex] ??= BaseRemViewModel.FindStoredReurCurveData(m_moduleController, earside);
        }
    }
}
