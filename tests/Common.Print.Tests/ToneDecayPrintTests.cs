using System.Collections.Generic;
using Common.Data.Aud.ToneDecay;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.ViewModels.Aud.ToneDecay;
using Xunit;

namespace Common.Print.Tests
{
    public class ToneDecayPrintTests
    {
        private static ISession AudSession(params ToneDecayCurveData[] curves)
        {
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            var dataSet = new ToneDecayDataSet();
            foreach (var curve in curves)
                dataSet.Add(curve);
            session.Add(dataSet);
            return session;
        }

        // The printed table shows the tone decay curves of the sessions it is given now: a session
        // whose curves hold no data leaves it empty, not showing the previous session's curves.
        [Fact]
        public void TableShowsNoCurvesOfAnEarlierSession()
        {
            var curve = new ToneDecayCurveData { Earside = Earside.Left };
            curve.Add(new ToneDecayDataPoint { Frequency = 1000, Level = 40 });
            var element = new PrintToneDecayTableViewModel { Sessions = new List<ISession> { AudSession(curve) } };
            element.Load(true);
            Assert.Single(element.TableViewModel.ToneDecayCurveData);

            element.Sessions = new List<ISession> { AudSession(new ToneDecayCurveData { Earside = Earside.Left }) };

            Assert.Empty(element.TableViewModel.ToneDecayCurveData);
        }
    }
}
