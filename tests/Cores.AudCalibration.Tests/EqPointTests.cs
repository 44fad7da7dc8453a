/*
 * Checks how EqPointViewModel converts between Q and bandwidth, and how it shows a high-order
 * filter's Q as an order held to a maximum.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Cores.AudCalibration.ViewModels;
using Xunit;

namespace Cores.AudCalibration.Tests
{
    public class EqPointTests
    {
        [Fact]
        public void A_point_of_the_equalizer_gives_its_width_as_bandwidth_and_a_high_order_filter_its_clamped_order()
        {
            var peak = new EqPointViewModel(new EqPoint { Frequency = 1000, Filter = FilterType.Peak, Q = 1.4142 });
            var highPass = new EqPointViewModel(new EqPoint { Frequency = 250, Filter = FilterType.HighOrderHighPass, Q = 60 });

            // A Q of 1.4142, about √2, gives a one-octave bandwidth.
            Assert.Equal(1.0, peak.Bandwidth, 3);
            Assert.False(peak.IsOrder);
            Assert.True(highPass.IsOrder);
            // Q 60 on a high-order high-pass is clamped to order 48.
            Assert.Equal(48, highPass.Order);
            Assert.Equal(250, highPass.Frequency);
        }

        [Fact]
        public void A_point_given_only_its_bandwidth_keeps_that_bandwidth_and_the_Q_it_means()
        {
            var peak = new EqPointViewModel(new EqPoint { Frequency = 1000, Filter = FilterType.Peak, Bandwidth = 1.0 });

            // Given only a one-octave bandwidth, the Q is derived back as about 1.414.
            Assert.Equal(1.414, peak.Q, 3);
            Assert.Equal(1.0, peak.Bandwidth, 3);
        }
    }
}
