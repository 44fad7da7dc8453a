/*
 * Drives BaseFftReader's gain ranging through a minimal subclass, on a REM/HIT device that offers
 * probe gains of 0, 10 and 20.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Cores.RemHit;
using Moq;
using Xunit;

public class ProbeGainTests
{
    /// <summary>
    /// The subclass adds no filters and makes the protected RangeGain callable. It is unsafe only
    /// for AddFilters' pointer parameter.
    /// </summary>
    private unsafe class Reader : BaseFftReader
    {
        public Reader(IFftControl fft, IRoutedHardwareDevice device) : base(1, fft, device, null) { }
        protected override void AddFilters(CPixMultiFilter* filters) { }
        public void Range() => RangeGain();
    }

    [Fact]
    public void LowLevelStepsTheGainUpOnceAndWaitsAfterTheSwitch()
    {
        var remHit = new Mock<IRemHitHardwareDevice>();
        remHit.Setup(d => d.ProbeGains).Returns(new List<double> { 0, 10, 20 });
        var device = new Mock<IRoutedHardwareDevice>();
        device.Setup(d => d.GetInterface<IRemHitHardwareDevice>()).Returns(remHit.Object);
        var fft = new Mock<IFftControl>();
        var reader = new Reader(fft.Object, device.Object);

        // No input reads as a low level, but without AutoIncrease the gain stays.
        reader.Range();
        Assert.Equal(-1, reader.ProbeGain);

        fft.Setup(f => f.ProbeGainControlMode).Returns(GainControlMode.Auto);
        reader.Range();
        Assert.Equal(0, reader.ProbeGain);

        // Right after a switch, ranging waits, so a second call leaves the gain where it is.
        reader.Range();
        Assert.Equal(0, reader.ProbeGain);
    }
}
