using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Cores.CoreEx;
using Hardware.AWRCHardware;

namespace Tests.Shared
{
    /// <summary>
    /// An AWRC in the device stand-in under the id, as the hardware manager lists it; <see cref="Plug(string, double, Func{double, double}, Func{double, double})"/>
    /// plugs one whose microphones pick up what its playback makes.
    /// </summary>
    internal class AwrcHardware : IHardware
    {
        public AwrcHardware(string id) { Id = id; }
        public string Id { get; }
        public string HardwareId => Id;
        public IList<string> HardwareIds => null;
        public IDictionary<string, string> Options { get; } = new Dictionary<string, string>();
        public IHardwareDevice Device { get; set; }
        public string Name => Id;

        /// <summary>
        /// What the playback makes on a side's output: the producer on the main input of its mux (the
        /// engine's tone or noise, of a type and frequency; the wave player's producer while it plays
        /// its file, which the stand-in decodes not: white noise here), its level [dB SPL] and the
        /// side's equalization [dB] at a frequency (the output equalizers are the third and fourth
        /// filters of the producer the device plays); null while the side is muted or nothing plays.
        /// </summary>
        public static unsafe (CPixAudioProducer.SoundType Type, int Frequency, double Level, Func<double, double> Equalization)? Sound(IHardware hardware, int side)
        {
            var playback = (PlaybackControl)hardware.Device.GetInterface<IPlaybackControl>();
            var mixer = playback.GetAudioMixer();
            var producer = mixer == null || mixer->OutputLine.Muted[side] ? null : (CPixAudioProducer*)playback.GetOutputMux()->Inputs[(int)PlaybackControl.MuxId.MUX_ID_MAIN];
            bool file = producer != null && producer->SoundTypeId == 0;
            if (producer == null || file && !((CPixMediaFileProducer*)producer)->IsPlaying) return null;
            var filters = (CPixFilteredProducer*)mixer->Audio->Producer;
            var equalizers = new[] { filters->Filters[2], filters->Filters[3] };
            return (file ? CPixAudioProducer.SoundType.eSoundWhiteNoise : producer->GetSoundType(), file ? 0 : ((CPixSoundProducer*)producer)->Frequency,
                playback.Level, f => equalizers.Sum(e => Equalized((CPixEqualizer*)e, side, f)));
        }

        /// <summary>The gain [dB] of an equalizer's channel at a frequency: linear in log frequency between its points.</summary>
        private static unsafe double Equalized(CPixEqualizer* equalizer, int channel, double frequency)
        {
            var data = (CPixEqualizer.CEqData*)equalizer->Data[channel];
            if (data == null || data->Count == 0) return 0;
            int i = 1;
            while (i < data->Count - 1 && data->Frequencies[i] < frequency) i++;
            double x = data->Count == 1 ? 0 : Math.Log(frequency / data->Frequencies[i - 1]) / Math.Log(data->Frequencies[i] / data->Frequencies[i - 1]);
            x = Math.Max(0, Math.Min(1, x));
            return data->InputGain + data->OutputGain + data->Gains[i - 1] + x * (data->Count == 1 ? 0 : data->Gains[i] - data->Gains[i - 1]);
        }

        /// <summary>
        /// Plugs an AWRC whose speakers play what the playback makes, each with the response [dB] by
        /// frequency: a tone, or a noise of its spectrum (white; pink; speech noise, made up here as
        /// white below 500 Hz and pink above; narrow band, a third of an octave) as pseudo-random noise
        /// repeating every block (its neighbouring bins a quarter period apart, so that each band reads
        /// its spectrum). Both microphones of a side hear the speaker; the probe what an aid makes of
        /// each sample [Pa] (the sample itself without one), the gain [dB] more.
        /// </summary>
        public static IHardware Plug(string id, double probeGain, Func<double, double> speaker, Func<double, double> aid = null)
        {
            var hardware = new AwrcHardware(id);
            var device = new CModeSwitch.Device(1024);
            var random = new Random(1);
            var phases = new double[2][];
            var tonePhases = new double[2];
            var played = new double[2][];
            device.Microphones = (side, input, rate, count) =>
            {
                // Both microphones of a side hear the block the speaker plays (read reference first).
                if (input == 0)
                {
                    var sound = Sound(hardware, side);
                    played[side] = new double[count];
                    double Gain(double f) => sound.Value.Equalization(f) + speaker(f);
                    double rms = sound == null ? 0 : 20e-6 * Math.Pow(10, sound.Value.Level / 20);
                    if (sound?.Type == CPixAudioProducer.SoundType.eSoundTone || sound?.Type == CPixAudioProducer.SoundType.eSoundWarble)
                    {
                        double amplitude = Math.Sqrt(2) * rms * Math.Pow(10, Gain(sound.Value.Frequency) / 20);
                        for (int i = 0; i < count; i++)
                            played[side][i] = amplitude * Math.Sin(tonePhases[side] += 2 * Math.PI * sound.Value.Frequency / rate);
                    }
                    else if (sound != null)
                    {
                        if (phases[side]?.Length != count)
                        {
                            phases[side] = new double[count];
                            for (int k = 1; k < count; k++) phases[side][k] = phases[side][k - 1] + (random.Next(2) == 0 ? 0.5 : -0.5) * Math.PI;
                        }
                        // Each bin's line: x[n] = sum a cos(2 pi k n / N + phase), the real part of the FFT of a e^(-i phase).
                        var re = new double[count];
                        var im = new double[count];
                        double total = 0;
                        for (int k = 1; k < count / 2; k++)
                        {
                            double f = (double)k * rate / count;
                            double power = sound.Value.Type == CPixAudioProducer.SoundType.eSoundPinkNoise ? 1 / f
                                : sound.Value.Type == CPixAudioProducer.SoundType.eSoundSpeechNoise ? 1 / Math.Max(f, 500)
                                : sound.Value.Type == CPixAudioProducer.SoundType.eSoundNarrowBand ? (Math.Abs(Math.Log(f / sound.Value.Frequency, 2)) <= 1.0 / 6 ? 1 : 0) : 1;
                            total += power;
                            double amplitude = Math.Sqrt(power) * Math.Pow(10, Gain(f) / 20);
                            re[k] = amplitude * Math.Cos(phases[side][k]);
                            im[k] = -amplitude * Math.Sin(phases[side][k]);
                        }
                        CPixMultiFilter.Fft(re, im);
                        // The noise without the gains has the level's RMS: its mean square is half the lines' powers.
                        for (int i = 0; i < count; i++) played[side][i] = re[i] * rms / Math.Sqrt(total / 2);
                    }
                }
                return played[side].Select(x => (input == 1 ? (aid?.Invoke(x) ?? x) * Math.Pow(10, probeGain / 20) : x)).ToArray();
            };
            CModeSwitch.Plug(id, device);
            hardware.Device = new AWRC(hardware);
            return hardware;
        }

        public static IHardware Plug(string id, double probeGain, double speakerLoss = 0) => Plug(id, probeGain, f => -speakerLoss);

        // At most 30 s: the stand-in feeds its blocks in real time, and a loaded machine may lag.
        public static void WaitWhile(Func<bool> condition)
        {
            for (int i = 0; i < 300 && condition(); i++) System.Threading.Thread.Sleep(100);
        }
    }
}
