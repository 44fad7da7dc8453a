using System;
using System.IO;
using Common.Interfaces.Core.Common;

namespace Modules.AudModule.ACT.Models
{
    /// <summary>
    /// The ACT stimulus as an external audio stream for both channels: the carrier noise of the sound
    /// (a 16-bit PCM wave, carrier in the first channel and the correlated sideband in the second),
    /// with the sideband added at the contrast level in dB while a contrast is presented, looped.
    /// </summary>
    public class ActSignal : IExternalAudioStream
    {
        private const int Channels = 2;
        private readonly short[] m_carrier;
        private readonly short[] m_sideband;
        private readonly int m_sampleRate;
        private readonly object m_lock = new object();
        private int m_position;
        private double? m_sidebandGain;

        /// <summary>
        /// Reads the sound; without a readable 16-bit PCM wave the signal is not valid and stays silent.
        /// </summary>
        public ActSignal(byte[] wave)
        {
            if (wave == null)
                return;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(wave)))
                {
                    reader.ReadBytes(12);
                    int channels = 0, bits = 0;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string id = new string(reader.ReadChars(4));
                        int size = reader.ReadInt32();
                        if (id == "fmt ")
                        {
                            reader.ReadInt16();
                            channels = reader.ReadInt16();
                            m_sampleRate = reader.ReadInt32();
                            reader.ReadBytes(6);
                            bits = reader.ReadInt16();
                            reader.ReadBytes(size - 16);
                        }
                        else if (id == "data" && channels == Channels && bits == 16)
                        {
                            int frames = size / (2 * Channels);
                            m_carrier = new short[frames];
                            m_sideband = new short[frames];
                            for (int i = 0; i < frames; i++)
                            {
                                m_carrier[i] = reader.ReadInt16();
                                m_sideband[i] = reader.ReadInt16();
                            }
                            break;
                        }
                        else
                            reader.ReadBytes(size);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                m_carrier = null;
            }
        }

        /// <summary>
        /// True when the sound was read.
        /// </summary>
        public bool IsValid => m_carrier != null && m_carrier.Length > 0;

        /// <summary>
        /// The length of one pass through the sound.
        /// </summary>
        public TimeSpan Duration => IsValid ? TimeSpan.FromSeconds((double)m_carrier.Length / m_sampleRate) : TimeSpan.Zero;

        /// <summary>
        /// Adds the sideband at the contrast level (dB re the carrier), or none.
        /// </summary>
        public void Present(int? contrastLevel)
        {
            lock (m_lock)
                m_sidebandGain = contrastLevel.HasValue ? Math.Pow(10, contrastLevel.Value / 20.0) : (double?)null;
        }

        public void GetAudioFormat(out int samplesPerSecond, out int channels, out int bitsPerSample, out bool isFloat)
        {
            samplesPerSecond = m_sampleRate;
            channels = Channels;
            bitsPerSample = 16;
            isFloat = false;
        }

        public byte[] GetStream(int bufferSize)
        {
            var buffer = new byte[bufferSize];
            lock (m_lock)
            {
                if (!IsValid)
                    return buffer;
                for (int i = 0; i + 2 * Channels <= bufferSize; i += 2 * Channels)
                {
                    double sample = m_carrier[m_position] + (m_sidebandGain ?? 0) * m_sideband[m_position];
                    short value = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, sample));
                    for (int c = 0; c < Channels; c++)
                    {
                        buffer[i + 2 * c] = (byte)value;
                        buffer[i + 2 * c + 1] = (byte)(value >> 8);
                    }
                    m_position = (m_position + 1) % m_carrier.Length;
                }
            }
            return buffer;
        }

        public void Reset()
        {
            lock (m_lock)
                m_position = 0;
        }
    }
}
