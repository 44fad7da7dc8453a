/*
 * Round-trips audiometry and hearing-instrument data through the Noah XML that the converters
 * write and read, and checks how probe points are resampled into fractional-octave bands. Each
 * enum or transducer is written with a ToXml extension, wrapped in the element it belongs in, and
 * read back with the matching To... extension. Sessions go out through
 * HitDataSetConverter.GenerateXml and come back through GetDataSet after the XML is printed and
 * parsed again, so only what survives the text form is compared.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Tests.Shared;
using Xunit;

namespace NoahData.Tests
{
    public class NoahDataTests
    {
        [Fact]
        public void AudiogramPointCodesGoToNoahXmlAndBack()
        {
            // Each status in the list must map to its own XML value and back again; two statuses
            // sharing one value would fail here.
            foreach (var status in new[] { AudStatus.Heard, AudStatus.NoResponse, AudStatus.DidNotTest, AudStatus.CouldNotTest, AudStatus.BetterThan })
                Assert.Equal(status, new XElement("Status", status.ToXml()).ToStatusAud());

            // An air-conduction insert transducer, faked with only Type and SubType set, is
            // written for the left ear.
            var insert = Fake<ITransducer>.Create(new Dictionary<string, object> { ["Type"] = TransducerType.AC, ["SubType"] = TransducerSubType.Inserts });
            var output = new XElement("StimulusSignalOutput", insert.ToXml(Earside.Left));
            // Ear and transducer share this one text value, so side, type, subtype and output are
            // all read back from the single string.
            Assert.Equal("InsertPhoneLeft", output.Value);
            Assert.Equal(Earside.Left, output.ToEarside());
            Assert.Equal(TransducerType.AC, output.ToTransducerType());
            Assert.Equal(TransducerSubType.Inserts, output.ToTransducerSubType());
            Assert.Equal(OutputType.AC1, output.ToOutputAud());

            var masking = new XElement("MaskingSignalType", SignalType.NarrowbandMasking.ToXml());
            // The value is read with isMasking set, as it would be from a masking element.
            Assert.Equal(SignalType.NarrowbandMasking, masking.ToSignalAud(isMasking: true));
        }

        [Fact]
        public void HitSessionGoesToNoahXmlAndBack()
        {
            // The fake configuration answers NoahVendorId with 7, the only setting it supplies.
            SuiteProps.Configuration = Fake<IConfiguration>.Create(new Dictionary<string, object> { ["NoahVendorId"] = (short)7 });
            var session = new SimpleSession(ModuleId.Hit, Earside.Left);
            var dataSet = new HitDataSet(TestId.FrequencyResponse);
            dataSet.Add(new FrequencyResponseCurveData
            {
                Conditions = new HitDataConditions { SignalType = HitSignalType.BbnPink, OutputType = HitOutputType.FF, Level = 60 },
                Points = new[] { new ProbePoint(500, 60, 85.5), new ProbePoint(1000, 60, 92) }
            });
            session.Add(dataSet);

            // Printing and parsing again keeps only what the text form holds, as a stored record
            // would.
            var xml = XElement.Parse(HitDataSetConverter.GenerateXml(session).ToString());
            var read = Assert.IsType<HitDataSet>(Assert.Single(HitDataSetConverter.GetDataSet(xml)));

            Assert.Equal(TestId.FrequencyResponse, read.TestId);
            var curve = Assert.IsType<FrequencyResponseCurveData>(Assert.Single(read));
            // Frequencies, inputs and outputs come back exactly, with the integer input level
            // compared as a double.
            Assert.Equal(new[] { (500, 60.0, 85.5), (1000, 60.0, 92.0) }, curve.Points.Select(p => (p.Frequency, p.Input, p.Output)));
            Assert.Equal(HitSignalType.BbnPink, curve.Conditions.SignalType);
            Assert.Equal(HitOutputType.FF, curve.Conditions.OutputType);
            Assert.Equal(60, curve.Conditions.Level);
        }

        [Fact]
        public void DistortionPointRecordedWithItsFundamentalOnlyGoesBackToNoahXml()
        {
            SuiteProps.Configuration = Fake<IConfiguration>.Create(new Dictionary<string, object> { ["NoahVendorId"] = (short)7 });
            var session = new SimpleSession(ModuleId.Hit, Earside.Left);
            var dataSet = new HitDataSet(TestId.HarmonicDistortion);
            // A 1000 Hz tone at 70 with points at 1000, 2000 and 3000 Hz at levels 90, 60 and 50.
            dataSet.Add(new HarmonicDistortionCurveData(1000, 70, new[] { new ProbePoint(1000, 0, 90), new ProbePoint(2000, 0, 60), new ProbePoint(3000, 0, 50) }, 1.5)
            {
                Conditions = new HitDataConditions { SignalType = HitSignalType.Tone, OutputType = HitOutputType.FF, Level = 70 }
            });
            session.Add(dataSet);
            var xml = XElement.Parse(HitDataSetConverter.GenerateXml(session).ToString());
            // A record that holds the fundamental and the distortion, without the harmonics' levels.
            xml.Descendants().Where(e => e.Name.LocalName == "Fx2" || e.Name.LocalName == "Fx3").Remove();

            var imported = new SimpleSession(ModuleId.Hit, Earside.Left);
            imported.Add(Assert.Single(HitDataSetConverter.GetDataSet(xml)));
            // The imported set is exported again; the output must not bring back the harmonic
            // levels that were removed.
            var exported = XElement.Parse(HitDataSetConverter.GenerateXml(imported).ToString());

            var point = Assert.Single(exported.Descendants().Where(e => e.Name.LocalName == "Point"));
            // Only frequency, input, the fundamental and the third-harmonic figure are written, in
            // that order, and the fundamental is written with one decimal.
            Assert.Equal(new[] { "Frequency", "Input", "Fx1", "ThirdHD" }, point.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("90.0", point.Elements().Single(e => e.Name.LocalName == "Fx1").Value);
        }

        [Fact]
        public void ProbePointsAreRebinnedToThirdOctaves()
        {
            // 1/16 octave points from 125 to 8000 Hz at a flat level: the next band count of the 3*2^n series.
            var points = Enumerable.Range(0, 97).Select(i => new ProbePoint((int)System.Math.Round(125 * System.Math.Pow(2, i / 16.0)), 60, 70)).ToArray();
            // 125 times 2 to the power 96/16 is 8000, so the 97 points span six octaves at 16
            // points per octave, and 16 rounds up to 24 bands per octave.
            Assert.Equal(24, OctaveRecalculations.BandsPerOctave(points));

            var octave = new OctaveRecalculations();
            // The bins must be built before Calc uses them; 3 asks for thirds of an octave between
            // the two limits.
            Assert.True(octave.CalcBins(3, 125, 8000));
            var bands = octave.Calc(points, true).ToList();

            // Band centres step by 2 to the power 1/3: 125 grows to about 157.5 and then 198.4,
            // shown as 157 and 198, and reaches 250 after three steps.
            Assert.Equal(new[] { 125, 157, 198, 250 }, bands.Take(4).Select(b => b.Frequency));
            Assert.Equal(8000, bands.Last().Frequency);
            // A flat input gives the same input and output in every band, to six decimal places.
            Assert.All(bands, b => { Assert.Equal(60, b.Input, 6); Assert.Equal(70, b.Output, 6); });
        }
    }
}
