/*
 * Builds the device API's exam objects by setting their properties through reflection, passes them
 * to the source's private ParseTymp and ParseReflexes methods, and collects what its
 * NewTympCurveReady and NewReflexLineReady events raise. The assertions pin down how the
 * tympanogram's values are scaled and offset, and how reflex traces group into one line per ear
 * and stimulus frequency.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Enums;
using Hardware.Impedance.Timpani;
using Peldador.Gen2.PortableMEA;
using Peldador.Gen2.PortableMEA.Exams;
using Xunit;

namespace Hardware.Impedance.Tests
{
    public class TimpaniImpSourceTests
    {
        // The exam classes of the device API are filled by its transfer manager only (internal setters).
        private static T Exam<T>(params object[] nameValues) where T : new()
        {
            var exam = new T();
            // Arguments alternate name and value. An odd count throws IndexOutOfRangeException,
            // and an unknown name leaves GetProperty null, so SetValue throws.
            for (int i = 0; i < nameValues.Length; i += 2)
                typeof(T).GetProperty((string)nameValues[i]).SetValue(exam, nameValues[i + 1]);
            return exam;
        }

        private static ReadOnlyCollection<T> List<T>(params T[] items) => new ReadOnlyCollection<T>(items);

        /// <summary>
        /// The 20 delay and 10 sampling step fixed here set the reflex point times checked below.
        /// </summary>
        private static ReflexTrace Reflex(Side side, int frequency, int level, bool found, params double[] admittances) =>
            Exam<ReflexTrace>("Parameters", Exam<ReflexParameters>("Side", side, "ProbeFrequency", 226, "StimulusFrequency", frequency,
                    "StimulusIntensity", level, "ReflexFound", found, "Delay", 20, "SamplingStep", 10),
                "Points", List(admittances.Select(a => Exam<ReflexPoint>("AdmittanceModule", a)).ToArray()));

        /// <summary>
        /// An exception from the invoked method arrives wrapped in TargetInvocationException.
        /// </summary>
        private static void Parse(TimpaniImpSource source, string method, params object[] args) =>
            typeof(TimpaniImpSource).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(source, args);

        [Fact]
        public void TransferredExamsBecomeTympCurvesAndReflexLinesPerEarAndFrequency()
        {
            var source = new TimpaniImpSource();
            var tymps = new List<(Earside, TympCurveData, DateTime?)>();
            var reflexes = new List<(Earside, ReflexDataLine, DateTime?)>();
            source.NewTympCurveReady += (side, data, time) => tymps.Add((side, (TympCurveData)data, time));
            source.NewReflexLineReady += (side, data, time) => reflexes.Add((side, (ReflexDataLine)data, time));
            var date = new DateTime(2024, 3, 15);

            var tymp = Exam<TympanometryTrace>(
                "Parameters", Exam<TympanometryParameters>("Side", Side.Right, "ProbeFrequency", 226,
                    "ECV", new MeasuredValue(900, Range.InRange), "AdmittancePeak", new MeasuredValue(1500, Range.InRange),
                    "PressurePeak", new MeasuredValue(-50, Range.BelowRange), "TympanometryWidth", new MeasuredValue(120, Range.InRange)),
                "Points", List(Exam<TympanometryPoint>("Pressure", -200, "AdmittanceModule", 1200.0)));
            Parse(source, "ParseTymp", tymp, (DateTime?)date);

            // The two left 1000 Hz traces merge into one line, and the right 500 Hz trace makes
            // its own.
            var exam = Exam<Reflex>("ExamDate", date, "Traces", List(
                Reflex(Side.Left, 1000, 90, false, 300, 300),
                Reflex(Side.Right, 500, 85, true, 400, 900, 600),
                Reflex(Side.Left, 1000, 95, true, 300, 500)));
            Parse(source, "ParseReflexes", exam);

            var (tympSide, curve, tympTime) = tymps.Single();
            Assert.Equal((Earside.Right, (DateTime?)date), (tympSide, tympTime));
            // Values are scaled by 1/1000, and the peak and the points are taken over the ECV: 900
            // gives 0.9, 1500 − 900 gives 0.6 and the point's 1200 − 900 gives 0.3.
            Assert.Equal(0.9, curve.Volume.Value, 6);
            Assert.Equal(0.6, curve.Compliance.Value, 6);
            // The pressure peak is flagged below range, so no ear pressure is set.
            Assert.Null(curve.EarPressure);
            Assert.Equal(120, curve.Gradient);
            Assert.Equal(-200, curve.Single().Pressure);
            Assert.Equal(0.3, curve.Single().Impedance, 6);

            // Lines follow the order of their first trace, so the left line comes first.
            Assert.Equal(new[] { Earside.Left, Earside.Right }, reflexes.Select(r => r.Item1).ToArray());
            var left = reflexes[0].Item2;
            Assert.Equal((1000, ImpOutputType.Ipsi, 226), (left.Frequency, left.OutputType, left.ProbeFrequency));
            Assert.Equal(new[] { (90, ReflexStatus.NotFound), (95, ReflexStatus.Found) }, left.Select(c => (c.Level, c.Status)).ToArray());
            var right = reflexes[1].Item2.Single();
            // Times start at minus the delay and advance by the sampling step: −20, −10, 0.
            Assert.Equal(new[] { -20, -10, 0 }, right.Select(p => p.Time).ToArray());
            // Each admittance less the first, over 1000: (900 − 400)/1000 = 0.5 and (600 −
            // 400)/1000 = 0.2. The largest of these is the line's maximum.
            Assert.Equal(new[] { 0, 0.5, 0.2 }, right.Select(p => Math.Round(p.Impedance, 6)).ToArray());
            Assert.Equal(0.5, right.MaxImpedanceLevel, 6);
        }
    }
}
