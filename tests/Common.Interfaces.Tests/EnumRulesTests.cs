/*
 * Tests of the extension methods and JSON conversion around the interface enums. They cover output
 * channel routing, input pin sides, fitting age brackets, prescription types per test, progress
 * errors, the latest microphone calibration time, and reading old, lowercase and numeric enum
 * names. A minimal IOutputChannel implementation carries just an output type and an ear side for
 * the routing extensions.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Targets;
using Newtonsoft.Json;
using Xunit;

namespace Common.Interfaces.Tests
{
    public class EnumRulesTests
    {
        class Channel : IOutputChannel
        {
            public Earside Earside { get; set; }
            public OutputType OutputType { get; set; }
            public ITransducer Transducer => null;
            public object Clone() => MemberwiseClone();
            /// <summary>
            /// Equality goes through the IsEqual extension, not through reference comparison.
            /// </summary>
            public bool Equals(IOutputChannel other) => this.IsEqual(other);
        }

        [Fact]
        public void OutputChannelRoutingJoinsTypeAndEarside()
        {
            var both = new Channel { OutputType = OutputType.AC1, Earside = Earside.Both };
            var left = new Channel { OutputType = OutputType.AC1, Earside = Earside.Left };
            // A channel on both ears includes the same type on one ear, whether it is asked with a
            // combined output type or with another channel.
            Assert.True(both.Includes(OutputType.AC1Left));
            Assert.True(both.Includes(left));
            Assert.False(left.Includes(OutputType.AC1Right));
            Assert.False(left.Includes(OutputType.BCLeft));
            // Earside.None is not included, even with the right output type.
            Assert.False(left.Includes(OutputType.AC1, Earside.None));
            Assert.Equal(OutputType.AC1Left, left.FullOutputType());
            Assert.Equal(OutputType.AC1Right, both.FullOutputType(Earside.Right));
            // Without an ear side argument, a Both channel keeps both flags combined instead of
            // naming one ear.
            Assert.Equal(OutputType.AC1 | OutputType.Both, both.FullOutputType());
        }

        [Fact]
        public void InputPinSideFollowsItsName()
        {
            Assert.Equal(0, InputPinType.RefLeft.Side());
            Assert.Equal(0, InputPinType.TubeLeft.Side());
            Assert.Equal(1, InputPinType.RefRight.Side());
            Assert.Equal(1, InputPinType.TubeRight.Side());
            Assert.Equal(-1, InputPinType.Undefined.Side());
        }

        [Fact]
        public void FittingAgeBrackets()
        {
            // Age counts from the given date to now: today falls in the first month, three months
            // back gives Months3, and fourteen months back falls in the 13 to 15 month bracket.
            Assert.Equal(FittingAge.Month1, DateTime.Now.ToFittingAge());
            Assert.Equal(FittingAge.Months3, DateTime.Now.AddMonths(-3).ToFittingAge());
            Assert.Equal(FittingAge.Months13To15, DateTime.Now.AddMonths(-14).ToFittingAge());
            // The default DateTime, an unset date, counts as adult.
            Assert.Equal(FittingAge.Adult, default(DateTime).ToFittingAge());
        }

        [Fact]
        public void PrescriptionTypesPerTest()
        {
            Assert.True(FittingPrescriptionType.NalNl3.IsDynamic());
            Assert.False(FittingPrescriptionType.NalNl3.IsStatic());
            Assert.Contains(FittingPrescriptionType.NalNl1Static, FittingPrescriptionTypeExtensions.GetStaticPrescriptionTypes());
            // CustomStatic is not among the listed static types.
            Assert.DoesNotContain(FittingPrescriptionType.CustomStatic, FittingPrescriptionTypeExtensions.GetStaticPrescriptionTypes());
            Assert.Equal(FittingPrescriptionTypeExtensions.GetRearPrescriptionTypes(), FittingPrescriptionTypeExtensions.GetPrescriptionTypes(TestId.RECD));
            // A test without prescriptions gives null, not an empty list, so a caller has to
            // handle null.
            Assert.Null(FittingPrescriptionTypeExtensions.GetPrescriptionTypes(TestId.Audiometry));
        }

        [Fact]
        public void ProgressErrors()
        {
            Assert.True(ProgressState.ComunicationError.IsError());
            Assert.True(ProgressState.ConnectionError.IsError());
            Assert.False(ProgressState.Finished.IsError());
        }

        [Fact]
        public void LatestMicrophoneCalibrationTime()
        {
            var data = new RemHitCalibrationData();
            // With no microphone data there is no calibration time.
            Assert.Null(data.GetCalibrationTime());
            var latest = new DateTime(2024, 5, 1);
            data.Data[RemHitCalibrationType.Reference] = new RemHitMicrophoneData { CalibrationTime = new DateTime(2023, 1, 1) };
            data.Data[RemHitCalibrationType.Probe] = new RemHitMicrophoneData { CalibrationTime = latest };
            data.Data[RemHitCalibrationType.Tube] = new RemHitMicrophoneData();
            // The latest time among the microphones wins; a microphone with no time set does not
            // change the result.
            Assert.Equal(latest, data.GetCalibrationTime());
        }

        [Fact]
        public void JsonReadsOldAndForeignNames()
        {
            // Reading accepts an older name, a lowercase name and the value's number; writing uses
            // the current name as a string.
            Assert.Equal(SignalType.BbnByrne, JsonConvert.DeserializeObject<SignalType>("\"BbnByrneO\""));
            Assert.Equal(SignalType.Tone, JsonConvert.DeserializeObject<SignalType>("\"tone\""));
            Assert.Equal(SignalType.Warble, JsonConvert.DeserializeObject<SignalType>(((int)SignalType.Warble).ToString()));
            Assert.Equal("\"PinkNoise\"", JsonConvert.SerializeObject(SignalType.PinkNoise));
            Assert.Equal(HitSignalType.BbnByrne, JsonConvert.DeserializeObject<HitSignalType>("\"BbnByrneO\""));
            // A JSON null reads as a null nullable enum.
            Assert.Null(JsonConvert.DeserializeObject<SignalType?>("null"));

            Assert.Equal(AudStandard.ANSI, JsonConvert.DeserializeObject<AudStandard>("\"ANSI S3.6\""));
            Assert.Equal(AudStandard.IEC, JsonConvert.DeserializeObject<AudStandard>("2"));
            // AudStandard also reads a descriptive text and a number, and an unknown text reads as
            // Undefined instead of failing.
            Assert.Equal(AudStandard.Undefined, JsonConvert.DeserializeObject<AudStandard>("\"other\""));
            Assert.Equal("\"IEC\"", JsonConvert.SerializeObject(AudStandard.IEC));
        }
    }
}
