/*
 * Builds a tiny PCM wave in memory and checks how ActSignal turns it into a looping stereo stream:
 * the carrier channel goes to both ears, and Present adds the sideband at a level or takes it
 * away.
 */
using System;
using System.IO;
using Modules.AudModule.ACT.Models;
using Xunit;

namespace Modules.AudModule.ACT.Tests
{
    public class ActSignalTests
    {
        /// <summary>A 16-bit stereo wave: carrier in the first channel, sideband in the second.</summary>
        private static byte[] Wave(params (short Carrier, short Sideband)[] frames)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + 4 * frames.Length);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)2);
            writer.Write(8000);
            writer.Write(32000);
            writer.Write((short)4);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(4 * frames.Length);
            foreach (var frame in frames)
            {
                writer.Write(frame.Carrier);
                writer.Write(frame.Sideband);
            }
            return stream.ToArray();
        }

        private static short[] Samples(byte[] buffer)
        {
            // Expects an even byte count. An odd one leaves the destination one byte short, and
            // BlockCopy throws.
            var samples = new short[buffer.Length / 2];
            Buffer.BlockCopy(buffer, 0, samples, 0, buffer.Length);
            return samples;
        }

        [Fact]
        public void TheStimulusAddsTheSidebandAtTheContrastLevelToBothEarsAndLoops()
        {
            var signal = new ActSignal(Wave((1000, 100), (-1000, 200)));
            signal.GetAudioFormat(out int rate, out int channels, out int bits, out bool isFloat);
            Assert.True(signal.IsValid);
            Assert.Equal((8000, 2, 16, false), (rate, channels, bits, isFloat));

            // 12 bytes are three frames, and the two-frame wave loops, so the third frame repeats
            // the first.
            Assert.Equal(new short[] { 1000, 1000, -1000, -1000, 1000, 1000 }, Samples(signal.GetStream(12)));

            signal.Reset();
            signal.Present(20);
            // At level 20 the sideband is multiplied by 10: 1000 + 10·100 = 2000 and −1000 +
            // 10·200 = 1000.
            Assert.Equal(new short[] { 2000, 2000, 1000, 1000 }, Samples(signal.GetStream(8)));

            signal.Present(null);
            // Present does not rewind: the stream carries on at the wave's first frame, now
            // without the sideband.
            Assert.Equal(new short[] { 1000, 1000 }, Samples(signal.GetStream(4)));
        }

        [Fact]
        public void WithoutItsSoundTheStimulusIsNotValidAndSilent()
        {
            var signal = new ActSignal(null);

            Assert.False(signal.IsValid);
            Assert.Equal(new byte[8], signal.GetStream(8));
            Assert.False(new ActSignal(new byte[] { 1, 2, 3 }).IsValid);
        }
    }
}
