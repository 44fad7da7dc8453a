/*
 * Checks the transducers TransducerManager creates: repeated ids give cached instances, reference
 * levels follow the standard and coupler, and a change of the manager's standard carries over to
 * an existing transducer's coupler.
 */
using System.Linq;
using Common.Interfaces.Enums;
using Cores.Core.Aud;
using Xunit;

namespace Cores.Core.Tests
{
    public class TransducerTests
    {
        // Reference levels of the data file (ISO 389-2, ANSI S3.6 inserts; ISO 389-1, ANSI S3.6
        // supra-aurals) per standard and coupler, interpolated between tabulated frequencies.
        [Fact]
        public void RetsplFollowsTheStandardAndCouplerAndIsInterpolatedBetweenFrequencies()
        {
            var manager = new TransducerManager { Standard = AudStandard.IEC };
            var insert = manager.CreateTransducer("EARTONE3A", TransducerType.AC, TransducerSubType.Inserts);
            // CreateTransducer hands back the same instance for a repeated id.
            Assert.Same(insert, manager.CreateTransducer("EARTONE3A", TransducerType.AC, TransducerSubType.Inserts));

            Assert.Equal("HA-2", insert.Coupler.Id);
            Assert.Equal(3.0, insert.GetRETSPL(SignalType.Tone, 2000));
            Assert.Equal(1.0, insert.GetRETSPL(SignalType.Warble, 1250));
            // With the last argument false, the untabulated 1250 Hz gives 0 instead of an
            // interpolated value.
            Assert.Equal(0.0, insert.GetRETSPL(SignalType.Tone, 1250, false));
            Assert.Equal(26.0, insert.GetRETSPL(SignalType.Tone, 100));
            Assert.Equal(-2.5, insert.GetRETSPL(AudStandard.ANSI, "HA-1", SignalType.Tone, 6000));
            Assert.Equal(15.0, insert.GetRETSPL(AudStandard.IEC, "IEC60318-4", SignalType.Tone, 4000));

            // TDH49 on the NBS 9-A coupler is given by ANSI only: under IEC it has the ear simulator.
            var tdh49 = manager.CreateTransducer("TDH49", TransducerType.AC, TransducerSubType.SupraAural);
            Assert.Equal(new[] { "IEC60318-1" }, tdh49.Couplers.Select(c => c.Id));
            Assert.Equal(9.0, tdh49.GetRETSPL(SignalType.Tone, 2000));
            manager.Standard = AudStandard.ANSI;
            Assert.Equal(AudStandard.ANSI, tdh49.Standard);
            // Under ANSI a second coupler can be chosen. Switching back to IEC resets the coupler
            // to the only one IEC offers.
            tdh49.Coupler = tdh49.Couplers.Single(c => c.Id == "IEC60318-3");
            Assert.Equal(11.0, tdh49.GetRETSPL(SignalType.Tone, 2000));
            manager.Standard = AudStandard.IEC;
            Assert.Equal("IEC60318-1", tdh49.Coupler.Id);

            // Text before the colon is dropped from the name, and an id with no data gives no
            // frequencies.
            var unknown = manager.CreateTransducer("1234:AD402L", TransducerType.AC, TransducerSubType.SupraAural);
            Assert.Equal("AD402L", unknown.Name);
            Assert.Empty(unknown.Frequencies);
        }
    }
}
