using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
	/// <summary>
	/// Rest of TinnitusSignal: the native chain. A tone producer and a noise producer, each with
	/// its gain filter, feed the tinnitus mux, which puts them on the signal's earside; the mux
	/// runs through the level gain filter (and the mute) and the pulse filter. The noise is shaped
	/// per side by the band filter of its producer around the signal frequency.
	/// </summary>
	public partial class TinnitusSignal
	{
		private const int ResponseStepsPerOctave = 6;

		/// <summary>
		/// Power of the shaped noise relative to flat noise, in dB (0 for flat noise).
		/// </summary>
		private double m_filterResponseRms;

		/// <summary>
		/// Response (dB) of the noise band filter of the signal's earside over the frequencies
		/// from 125 Hz to 16 kHz.
		/// </summary>
		public virtual unsafe IList<Point> Response
		{
			get
			{
				var response = new List<Point>();
				if (this.m_responseFrequencies != null)
				{
					for (int i = 0; i < this.m_responseFrequencies->Count; i++)
						response.Add(new Point(this.m_responseFrequencies->Data[i], this.m_filterResponse->Data[i]));
				}
				return response;
			}
		}

		SignalType ITinnitusSignal.NoiseSignalType
		{
			get
			{
				return this.NoiseSignalType;
			}
			set
			{
				// Only the shapes with a noise band play the noise signal type; flat noise plays
				// the masking type.
				if (this.m_noiseSignalType != value) {
					this.m_noiseSignalType = value;
					this.SetNoiseSoundType();
				}
			}
		}

		/// <summary>
		/// The signal type whose calibration the signal's level follows: the tone's when it has
		/// one, the masking noise's for flat noise, else narrow band noise.
		/// </summary>
		private SignalType RetsplSignalType
		{
			get
			{
				switch (this.m_signalShape) {
					case ITinnitusSignal.SignalShapeType.ToneWithNoise:
						return SignalType.Tone;
					case ITinnitusSignal.SignalShapeType.Broadband:
						return this.m_maskingSignalType;
				}
				return SignalType.NarrowBand;
			}
		}

		private SignalType PlaybackNoiseSignalType
		{
			get
			{
				return this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband ? this.m_maskingSignalType : this.m_noiseSignalType;
			}
		}

		/// <summary>
		/// The level of the signal on the channel's scale: its level plus the calibration offset
		/// at its frequency, less the largest offset of the control, and raised by the power the
		/// noise band loses.
		/// </summary>
		internal double GetCompensatedLevel(Earside earside)
		{
			int index = (int)earside;
			return this.m_levels[index] + this.GetOffset(earside, this.m_frequency) - this.m_tinControl.GetMaxOffset(earside) - this.m_filterResponseRms;
		}

		private double GetMaxChannelLevel(Earside earside, double frequency)
		{
			return this.SignalChannel.GetMaxLevel((int)Math.Round(frequency, MidpointRounding.AwayFromZero), this.RetsplSignalType, AudioMode.Tinnitus);
		}

		private unsafe void Create()
		{
			CPixContext* context = this.GetContext();
			this.m_toneProducer = CPixSoundProducer.Create(context, CPixAudioProducer.SoundType.eSoundTone);
			this.m_noiseProducer = CPixSoundProducer.Create(context, CPixAudioProducer.SoundType.eSoundWhiteNoise);
			this.SetNoiseSoundType();
			CPixSoundProducer.getCompressor(this.m_noiseProducer)->setTryFFTCompress(this.m_signalShape != ITinnitusSignal.SignalShapeType.Broadband);
			this.m_toneGainFilter = CPixGainFilter.Create(context);
			this.m_noiseGainFilter = CPixGainFilter.Create(context);
			this.m_toneFilteredProducer = CreateFilteredProducer(context, (CPixAudioProducer*)this.m_toneProducer, (CPixAudioFilter*)this.m_toneGainFilter);
			this.m_noiseFilteredProducer = CreateFilteredProducer(context, (CPixAudioProducer*)this.m_noiseProducer, (CPixAudioFilter*)this.m_noiseGainFilter);
			this.m_tinnitusMux = CTinnitusMux.Create(context);
			((CPixAudioMux*)this.m_tinnitusMux)->SetInput(0, (CPixAudioProducer*)this.m_toneFilteredProducer);
			((CPixAudioMux*)this.m_tinnitusMux)->SetInput(1, (CPixAudioProducer*)this.m_noiseFilteredProducer);
			this.m_gainFilter = CPixGainFilter.Create(context);
			this.m_pulseFilter = CPixPulseFilter.Create(context);
			this.m_filteredProducer = CreateFilteredProducer(context, (CPixAudioProducer*)this.m_tinnitusMux, (CPixAudioFilter*)this.m_gainFilter);
			CAudCoreCalls.AddFilter(this.m_filteredProducer, (CPixAudioFilter*)this.m_pulseFilter, false);
			CPixGainFilter.setMute(this.m_gainFilter, !this.m_isPresented, 2);
			this.SetRouting();
			this.UpdateMaxLevels();
			this.SetFilters();
		}

		private static unsafe CPixFilteredProducer* CreateFilteredProducer(CPixContext* context, CPixAudioProducer* producer, CPixAudioFilter* filter)
		{
			CPixFilteredProducer* filteredProducer = CPixFilteredProducer.Create(context);
			CAudCoreCalls.SetProducer(filteredProducer, producer);
			CAudCoreCalls.AddFilter(filteredProducer, filter, false);
			return filteredProducer;
		}

		private unsafe void Destroy()
		{
			CAudCoreCalls.Delete(this.m_filteredProducer);
			this.m_filteredProducer = null;
			CPixPulseFilter.Destroy(this.m_pulseFilter);
			this.m_pulseFilter = null;
			CAudCoreCalls.Delete(this.m_gainFilter);
			this.m_gainFilter = null;
			CAudCoreCalls.Delete(this.m_tinnitusMux);
			this.m_tinnitusMux = null;
			CAudCoreCalls.Delete(this.m_toneFilteredProducer);
			this.m_toneFilteredProducer = null;
			CAudCoreCalls.Delete(this.m_noiseFilteredProducer);
			this.m_noiseFilteredProducer = null;
			CAudCoreCalls.Delete(this.m_toneGainFilter);
			this.m_toneGainFilter = null;
			CAudCoreCalls.Delete(this.m_noiseGainFilter);
			this.m_noiseGainFilter = null;
			CAudCoreCalls.Delete(this.m_toneProducer);
			this.m_toneProducer = null;
			CAudCoreCalls.Delete(this.m_noiseProducer);
			this.m_noiseProducer = null;
			std.FrequencyVector.Destroy(this.m_responseFrequencies);
			this.m_responseFrequencies = null;
			std.ResponseVector.Destroy(this.m_filterResponse);
			this.m_filterResponse = null;
		}

		private unsafe void SetNoiseSoundType()
		{
			if (this.m_noiseProducer != null)
				CPixSoundProducer.setSoundType(this.m_noiseProducer, (int)this.PlaybackNoiseSignalType);
		}

		/// <summary>
		/// Tunes the tone and the noise band of each side to the frequency (flat noise has no
		/// band), then sets the shares of tone and noise and the gains.
		/// </summary>
		private unsafe void SetFilters()
		{
			if (this.m_noiseProducer == null)
				return;
			this.m_toneProducer->SetFrequency((int)Math.Round(this.m_frequency, MidpointRounding.AwayFromZero));
			CBiQuadIIR* iir = this.IIR;
			for (int side = 0; side < 2; side++) {
				double bandwidth = this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband ? 0.0 : this.m_noise[side].Bandwidth;
				iir->SetBand(side, this.m_frequency, bandwidth, this.m_noise[side].Slope);
			}
			this.UpdateFilterResponseRMS();
			this.SetToneToNoiseRatio();
			if (this.SignalChannel.OutputChannel != null)
				this.SetFilterGains();
		}

		/// <summary>
		/// Takes the response of the band filter of the signal's earside, by sixths of an octave,
		/// and the mean power of it.
		/// </summary>
		private unsafe void UpdateFilterResponseRMS()
		{
			if (this.m_noiseProducer == null)
				return;
			if (this.m_responseFrequencies == null) {
				int count = 7 * ResponseStepsPerOctave + 1;
				this.m_responseFrequencies = std.FrequencyVector.Create(count);
				this.m_filterResponse = std.ResponseVector.Create(count);
				for (int i = 0; i < count; i++)
					this.m_responseFrequencies->Data[i] = 125.0 * Math.Pow(2.0, (double)i / ResponseStepsPerOctave);
			}
			CBiQuadIIR* iir = this.IIR;
			int channel = this.m_earside == Earside.Right ? 1 : 0;
			double power = 0.0;
			for (int i = 0; i < this.m_responseFrequencies->Count; i++) {
				double response = iir->GetResponse(channel, this.m_responseFrequencies->Data[i]);
				this.m_filterResponse->Data[i] = response;
				power += Math.Pow(10.0, response / 10.0);
			}
			this.m_filterResponseRms = 10.0 * Math.Log10(power / this.m_responseFrequencies->Count);
		}
	}
}
