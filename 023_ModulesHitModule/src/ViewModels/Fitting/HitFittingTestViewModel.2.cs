using System.Linq;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Enums;
using Modules.HitModule.ViewModels.Tests;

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
            return m_reurCurveData[earsideIndex] ??= (m_moduleController.Sessions?
                    .FirstOrDefault(s => s.ModuleId == ModuleId.Rem && s.Earside == earside &&
                                         s.Any(d => d.TestId == TestId.REUR.ToDataSetId()))?
                    .FirstOrDefault(d => d.TestId == TestId.REUR.ToDataSetId()) as ReXrDataSet)?.FirstOrDefault();
        }
    }
}
