/*
 * Forwards immediate probe data from the core to the live-data path of BaseHitTest while a test
 * runs, subscribing on start and unsubscribing on stop. CalcHfa computes an HFA value for derived
 * tests, giving null when the hearing aid, its HFA frequencies or the points are missing.
 */
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    internal class BaseFrequencyTest : BaseHitTest
    {

        #region Initialization

        public BaseFrequencyTest(HitControl hitControl) : base(hitControl)
        {
        }

        protected override void OnStart()
        {
            // Removing before adding keeps a single subscription when OnStart runs again.
            HitCore.OnImmediateData -= OnImmediateDataAvailable;
            HitCore.OnImmediateData += OnImmediateDataAvailable;
        }

        protected override void OnStop()
        {
            m_hitCore.OnImmediateData -= OnImmediateDataAvailable;
        }

        protected double? CalcHfa(ProbePoint[] points, ProbePoint.Type type = ProbePoint.Type.Output)
        {
            if (m_hitControl.HearingAid?.HfaFrequencies == null)
            {
                return null;
            }

            if (points == null || points.Length == 0)
            {
                return null;
            }

            return Calc.CalculateHfa(m_hitControl.HearingAid.HfaFrequencies, points, type);
        }

        private void OnImmediateDataAvailable(Earside earside, ProbePoint[] points)
        {
            ProcessLiveData(points);
        }

        #endregion
    }
}
