/*
 * Drives a tinnitus test signal built from a chain of native audio objects: tone and noise
 * producers, tone and noise gain filters, an output gain filter, a pulse filter and a mux that
 * routes to the ears. Property setters keep the value in a managed field, skip the work when
 * nothing changed, and then push the change into the native chain through SetRouting, SetFilters,
 * SetToneToNoiseRatio or UpdateLevels. Per-ear state lives in two-element arrays indexed by the
 * Earside value. Update suspension is delegated to the owning audiometer. GC.KeepAlive(this) after
 * native or audiometer calls keeps the object reachable until those calls return.
 */
using System;
using Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
	public partial class TinnitusSignal : ITinnitusSignal
	{
		#region Instantiation

		/// <summary>
		/// Defaults are 1000 Hz, level 70 on both ears and a tone-to-noise ratio of 0.6. Every
		/// native pointer starts null, and Create is called only after every field has its default.
		/// </summary>
		public unsafe TinnitusSignal(BaseAudiometer audiometer, TinnitusControl tinControl)
		{
			this.m_audiometer = audiometer;
			this.m_tinControl = tinControl;
			this.m_frequency = 1000;
			ITinnitusSignal.NoiseShape[] vnoise = new ITinnitusSignal.NoiseShape[2];
			vnoise.Initialize();
			this.m_noise = vnoise;
			this.m_tinnitusMux = null;
			this.m_toneProducer = null;
			this.m_downsampleProducer = null;
			this.m_noiseProducer = null;
			this.m_toneFilteredProducer = null;
			this.m_noiseFilteredProducer = null;
			this.m_filteredProducer = null;
			this.m_toneGainFilter = null;
			this.m_noiseGainFilter = null;
			this.m_gainFilter = null;
			this.m_pulseFilter = null;
			this.m_iirFilter = null;
			this.m_responseFrequencies = null;
			this.m_filterResponse = null;
			this.m_signalShape = ITinnitusSignal.SignalShapeType.ToneWithNoise;
			this.m_noiseSignalType = SignalType.WhiteNoise;
			this.m_maskingSignalType = SignalType.WhiteNoise;
			this.m_showMode = 0;
			this.m_levels = new double[2] { 70, 70 };
			this.m_externalLevelOffsets = new double[] { 0, 0 };
			this.m_maxLevels = new double[] { 0, 0 };
			this.m_toneToNoiseRatio = 0.6;
			this.Create();
		}

		/// <summary>
		/// Both finalizer-side and Dispose-side cleanup end in Destroy.
		/// </summary>
		private void FinalCleanup()
		{
			this.Cleanup();
		}

		private void Cleanup()
		{
			this.Destroy();
		}
		#endregion

		#region Implementation of ITinnitusSignal

		/// <summary>
		/// Returns the last producer of the chain, which is null until Create has set it.
		/// </summary>
		public unsafe CPixAudioProducer* GetProducer()
		{
			return (CPixAudioProducer*)this.m_filteredProducer;
		}

		/// <summary>
		/// Suspension state belongs to the audiometer, so it is shared with everything else that
		/// uses that audiometer.
		/// </summary>
		public virtual void SuspendUpdate()
		{
			this.m_audiometer.SuspendUpdate();
			GC.KeepAlive(this);
		}

		public void ResumeUpdate()
		{
			this.ResumeUpdate(true);
		}

		public virtual void ResumeUpdate(bool doUpdate)
		{
			this.m_audiometer.ResumeUpdate(doUpdate);
			GC.KeepAlive(this);
		}

		public virtual bool IsUpdateSuspended
		{
            get
            {
                var flag = this.m_audiometer.IsUpdateSuspended;
                GC.KeepAlive(this);
                return flag;
			}
		}

		public virtual Earside Earside
		{
			get
			{
				return this.m_earside;
			}

			set
			{
				if (this.m_earside != value) {
					this.m_earside = value;
					this.SetRouting();
				}
			}
		}

		public virtual double Frequency
		{
			get
			{
				return this.m_frequency;
			}

			set
			{
				// Clamps to the range 125 up to the control's MaxFrequency. For example, 100
				// becomes 125. Max levels are recomputed before SetFilters, so stored levels are
				// already clamped to the new frequency's ceiling.
				if (value < 125)
				   value = 125;
				else if (value > this.m_tinControl.MaxFrequency)
				   value = this.m_tinControl.MaxFrequency;
				if (this.m_frequency != value) {
					this.m_frequency = value;
					this.UpdateMaxLevels();
					this.SetFilters();
				}
			}
		}

		/// <summary>
		/// Broadband has no single frequency and reports 0. Otherwise the frequency is rounded, for
		/// example 1000.5 becomes 1001.
		/// </summary>
		public int ActualFrequency
		{
            get
            {
                int result;
                if (this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband)
                   result = 0;
                else
                    result = (int)Math.Round(this.Frequency, MidpointRounding.AwayFromZero);
                GC.KeepAlive(this);
                return result;
            }
		}

		public virtual double Level
		{
			get
			{
				return this.GetLevel(this.m_earside);
			}

			set
			{
				this.SetLevel(this.m_earside, value);
			}
		}

		/// <summary>
		/// Left or Right reads its own entry. Any wider side returns the louder ear, for example
		/// levels 60 and 65 give 65.
		/// </summary>
		public virtual double GetLevel(Earside earside)
		{
			double result;
			if (earside <= Earside.Right)
				result = this.m_levels[(int)earside];
			else
				result = (this.m_levels[0] <= this.m_levels[1] ? this.m_levels[1] : this.m_levels[0]);
			return result;
		}

		/// <summary>
		/// An unchanged level returns early, so no native update happens. Otherwise UpdateLevels
		/// pushes the new gain for the side or sides given.
		/// </summary>
		public virtual void SetLevel(Earside earside, double level)
		{
			if (earside >= Earside.Both) {
				if (this.m_levels[0] == level && this.m_levels[1] == level)
					return;
				this.m_levels[0] = level;
				this.m_levels[1] = level;
			} else {
				if (this.GetLevel(earside) == level)
					return;
				this.m_levels[(int)earside] = level;
			}
			this.UpdateLevels(earside);
		}

		/// <summary>
		/// The earside value indexes the two-element array directly, so it must be a single side.
		/// </summary>
		public virtual double GetMaxLevel(Earside earside)
		{
			return this.m_maxLevels[(int)earside];
		}

		public virtual double ToneToNoiseRatio
		{
			get
			{
				return this.m_toneToNoiseRatio;
			}

			set
			{
				if (value != this.m_toneToNoiseRatio) {
					this.m_toneToNoiseRatio = value;
					this.SetToneToNoiseRatio(this.m_toneToNoiseRatio);
				}
			}
		}

		public virtual unsafe bool IsPresented
		{
			get
			{
                return this.m_isPresented;
            }
			set
			{
				if (this.m_isPresented != value) {
                    this.m_isPresented = value;
                    // Not presented means muted. If the gain filter does not exist yet, the flag
                    // is still stored but nothing is applied.
                    if (this.m_gainFilter != null)
                       CPixGainFilter.setMute((CPixGainFilter*)this.m_gainFilter, !this.m_isPresented, 2);
                    GC.KeepAlive(this);
                }
			}
		}

		public virtual unsafe int PulseTime
        {
            get
            {
                return this.m_pulseTime;
            }
            set
            {
                if (this.m_pulseTime != value) {
                    this.m_pulseTime = value;
                    if (this.m_pulseFilter != null)
                        CPixPulseFilter.Setup((CPixPulseFilter*)this.m_pulseFilter, this.m_pulseTime, this.m_pulseTime);
                    GC.KeepAlive(this);
                }
            }
        }

		/// <summary>
		/// The bit test (num+1) &amp; (side+1) picks the ears. Side 0 gives mask 1, which matches
		/// index 0 only. Side 1 gives mask 2, which matches index 1 only. Side 2 gives mask 3,
		/// which matches both.
		/// </summary>
		public virtual void SetNoise(ITinnitusSignal.NoiseShape noise, int side)
		{
			int num = 0;
			if (num < 2) {
				do {
					if ((num + 1 & side + 1) != 0)
						this.m_noise[num] = noise;
					num++;
				} while (num < 2);
			}
			this.SetFilters();
		}

		public virtual ITinnitusSignal.NoiseShape GetNoise(int side)
		{
			return this.m_noise[side];
		}

		public virtual unsafe ITinnitusSignal.SignalShapeType SignalShape
		{
			get
			{
				return this.m_signalShape;
			}

			// If the noise producer exists, outputs are muted and the channel level is zeroed
			// while the producer type, max levels, compression mode, filter response, filters and
			// both ear levels are rebuilt. Outputs are then unmuted and updates resumed. Without a
			// producer, only the shape is stored.
			set
			{
				if (this.m_signalShape != value) {
					this.m_signalShape = value;
					if (this.m_noiseProducer != null) {
						BaseAudiometer baseAudiometer = this.m_audiometer;
						baseAudiometer.MuteOutputs(true);
						this.SignalChannel.Level = (0);
						this.SuspendUpdate();
						CPixSoundProducer.setSoundType((CPixSoundProducer*)this.m_noiseProducer, (int)this.PlaybackNoiseSignalType);
						this.UpdateMaxLevels();
						// FFT compression is tried for every shape except Broadband.
						CPixSoundProducer.getCompressor((CPixSoundProducer*)this.m_noiseProducer)->setTryFFTCompress(this.m_signalShape != ITinnitusSignal.SignalShapeType.Broadband);
						this.UpdateFilterResponseRMS();
						this.SetFilters();
						this.UpdateLevels(Earside.Both);
						baseAudiometer = this.m_audiometer;
						baseAudiometer.MuteOutputs(false);
						this.ResumeUpdate();
					}
				}
			}
		}

		public virtual SignalType NoiseSignalType
		{
			get
			{
				return this.m_noiseSignalType;
			}
		}

		public virtual unsafe SignalType MaskingSignalType
		{
			get
			{
				return this.m_maskingSignalType;
			}

			set
			{
				if (this.m_maskingSignalType != value) {
					this.m_maskingSignalType = value;
					// The masking type reaches the producer only in Broadband shape.
					if (this.m_noiseProducer != null && this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband)
						CPixSoundProducer.setSoundType((CPixSoundProducer*)this.m_noiseProducer, (int)this.PlaybackNoiseSignalType);
                    GC.KeepAlive(this);
                }
			}
		}

		/// <summary>
		/// Six per order, for example order 3 gives 18.
		/// </summary>
		public virtual double OrderToAttenuation(int order)
		{
			return order * 6;
		}

		public virtual int AttenuationToOrder(double attenuation)
        {
			// This is the inverse of OrderToAttenuation with rounding, for example 20 gives 3 and
			// 21 gives 4.
			int num = (int)Math.Round(attenuation / 6, MidpointRounding.AwayFromZero);
			GC.KeepAlive(this);
			return num;
        }
        #endregion

        #region Implementation

		internal double GetExternalLevelOffset(Earside earside)
		{
			// Any side wider than Right reads the index-0 entry.
			int num = ((int)earside <= 1) ? ((int)earside) : 0;
			return this.m_externalLevelOffsets[num];
		}

		internal unsafe void SetExternalLevelOffset(Earside earside, double offset)
		{
			int num = ((int)earside <= 1) ? ((int)earside) : 0;
			// Both sides changing together refreshes both channels of the gain filter. A single
			// side updates only its own channel.
			if (earside >= Earside.Both) {
				if (this.m_externalLevelOffsets[0] != offset || this.m_externalLevelOffsets[1] != offset) {
					this.m_externalLevelOffsets[0] = offset;
					this.m_externalLevelOffsets[1] = offset;
					this.SetFilterGains();
				}
			} else if (this.m_externalLevelOffsets[num] != offset) {
				this.m_externalLevelOffsets[num] = offset;
				CPixGainFilter.setLevel((CPixGainFilter*)this.m_gainFilter, this.GetTotalGain(earside), (int)earside);
				GC.KeepAlive(this);
			}
		}

		internal void UpdateMaxLevels()
		{
			for (int i = 0; i < 2; i++) {
				this.m_maxLevels[i] = (this.GetMaxChannelLevel((Earside)i, this.m_frequency));
                // Non-broadband shapes lose 14 from the channel maximum. For example, 100 becomes
                // 86, and a stored level of 90 is cut to 86.
                this.m_maxLevels[i] -= (this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband) ? 0 : 14;
				if (this.m_levels[i] > this.m_maxLevels[i])
					this.m_levels[i] = this.m_maxLevels[i];
			}
		}
		#endregion

		#region Properties

        private unsafe CPixContext* GetContext()
        {
            var context = this.m_audiometer.GetContext();
            GC.KeepAlive(this);
            return context;
        }

		private System.Collections.Generic.IList<ISignalChannel> Channels
        {
            get
            {
                var list = this.m_audiometer.Channels;
                GC.KeepAlive(this);
                return list;
            }
        }

		private ISignalChannel SignalChannel
		{
			get
			{
                var channel = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                return channel;
			}
		}

		private ITransducer Transducer
        {
            get
            {
                var channel = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                var transducerChannel = channel.OutputChannel.Transducer;
                GC.KeepAlive(this);
                return transducerChannel;
            }
        }

		private unsafe CBiQuadIIR* IIR
        {
            get
            {
                var iir = CPixSoundProducer.GetIIR((CPixSoundProducer*)this.m_noiseProducer);
                GC.KeepAlive(this);
                return iir;
            }
        }
		#endregion

		#region Helpers

		private double GetTotalGain(Earside earside)
		{
			int num = (int)earside;
			// Sums the calibration offset, the ear's level and its external offset. The earside
			// must be a single side because it indexes the two-element arrays.
			double num2 = this.GetOffset(earside, this.m_frequency) + this.m_levels[num] + this.m_externalLevelOffsets[num];
			double compensatedLevel = this.GetCompensatedLevel(earside);
            // The 14 added here matches the 14 removed from the max level in UpdateMaxLevels. For
            // example, offset 10, level 70, external 0 and compensation 5 in a tone shape give 14
            // + 80 - 5 = 89.
            return ((this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband) ? 0 : 14) + num2 - compensatedLevel;
		}

		private unsafe void SetRouting()
		{
			// Before the mux exists there is nothing to route. Afterwards every mux input is
			// connected to the current ear.
			if (this.m_tinnitusMux != null) {
				int num = 0;
				if (num < CPixAudioMux.numChannels((CPixAudioMux*)this.m_tinnitusMux)) {
					do {
						CPixAudioMux.connect((CPixAudioMux*)this.m_tinnitusMux, num, (int)this.m_earside, -1);
						num++;
					} while (num < CPixAudioMux.numChannels((CPixAudioMux*)this.m_tinnitusMux));
				}
                GC.KeepAlive(this);
			}
		}

		private unsafe void SetFilterGains()
		{
			CPixGainFilter.setLevel((CPixGainFilter*)this.m_gainFilter, this.GetTotalGain((Earside)0), 0);
			CPixGainFilter.setLevel((CPixGainFilter*)this.m_gainFilter, this.GetTotalGain((Earside)1), 1);
			GC.KeepAlive(this);
		}

		private void SetToneToNoiseRatio()
		{
			this.SetToneToNoiseRatio(this.m_toneToNoiseRatio);
		}

		private unsafe void SetToneToNoiseRatio(double ratio)
		{
			// ToneWithNoise at ratio 0.6 gives tone 0.6 and noise 0.4. Broadband gives tone 0 and
			// noise 1. Other shapes give tone 0 and noise 1 - ratio. m_muteNoise forces the noise
			// gain to 0.
			double toneGain = (this.m_signalShape == ITinnitusSignal.SignalShapeType.ToneWithNoise) ? ratio : 0.0;
			double noiseGain = this.m_muteNoise ? 0.0 : ((this.m_signalShape == ITinnitusSignal.SignalShapeType.Broadband) ? 1.0 : (1.0 - ratio));
            CPixGainFilter.setGain((CPixGainFilter*)this.m_noiseGainFilter, noiseGain, 0);
            CPixGainFilter.setGain((CPixGainFilter*)this.m_toneGainFilter, toneGain, 0);
            GC.KeepAlive(this);
        }

		private unsafe void UpdateLevels(Earside earsdie)
        {
            var outputChannel = this.m_audiometer.Channels[0].OutputChannel;
            GC.KeepAlive(this);
            // Without an output channel, no levels are pushed.
            if (outputChannel == null) {
                GC.KeepAlive(this);
			} else {
                // Disposing in finally ends the suspension even if a native call throws.
                var suspendUpdate = new SuspendUpdate(this);
                try {
                    for (Earside earside = Earside.Left; earside <= Earside.Right; earside++) {
                        if (earsdie.Includes(earside)) {
                            // The control updates its own levels for that ear before the gain
                            // filter receives the total gain.
                            this.m_tinControl.UpdateLevels(earside);
                            CPixGainFilter.setLevel((CPixGainFilter*)this.m_gainFilter, this.GetTotalGain(earside), (int)earside);
                        }
                    }
                }
                finally {
                    suspendUpdate.Dispose();
                }
                GC.KeepAlive(this);
			}
        }

		private double GetOffset(Earside earsise, double frequency)
        {
            var audiometer = m_audiometer;
            var channel = m_audiometer.Channels[0];
			GC.KeepAlive(this);
            var transducerChannel = channel.OutputChannel.Transducer;
			GC.KeepAlive(this);
            // The frequency is rounded to a whole number for the calibration lookup, which uses
            // Calibration mode.
            var offset = audiometer.CalculateTargetOffset(channel, earsise, transducerChannel, (int)Math.Round(frequency, MidpointRounding.AwayFromZero), RetsplSignalType, AudioMode.Calibration);
            GC.KeepAlive(this);
            return offset;
		}

		#endregion

		#region Fields

		private BaseAudiometer m_audiometer;
		private TinnitusControl m_tinControl;
		private bool m_isActive;
		private Earside m_earside;
		private double m_frequency;
		/// <summary>
		/// Levels, external offsets, max levels and noise shapes are two-element arrays, one entry
		/// per ear.
		/// </summary>
		private double[] m_levels;
		private double[] m_externalLevelOffsets;
		private double m_toneToNoiseRatio;
		private bool m_muteNoise;
		private bool m_isPresented;
		private int m_pulseTime;
		private double[] m_maxLevels;
		private ITinnitusSignal.NoiseShape[] m_noise;
		private unsafe CTinnitusMux* m_tinnitusMux;
		private unsafe CPixSoundProducer* m_toneProducer;
		private unsafe CPixResamplingProducer* m_downsampleProducer;
		private unsafe CPixSoundProducer* m_noiseProducer;
		private unsafe CPixFilteredProducer* m_toneFilteredProducer;
		private unsafe CPixFilteredProducer* m_noiseFilteredProducer;
		private unsafe CPixFilteredProducer* m_filteredProducer;
		private unsafe CPixGainFilter* m_toneGainFilter;
		private unsafe CPixGainFilter* m_noiseGainFilter;
		private unsafe CPixGainFilter* m_gainFilter;
		private unsafe CPixPulseFilter* m_pulseFilter;
		private unsafe CIIRFilter* m_iirFilter;
		private unsafe std.FrequencyVector* m_responseFrequencies;
		private unsafe std.ResponseVector* m_filterResponse;
		private ITinnitusSignal.SignalShapeType m_signalShape;
		private SignalType m_noiseSignalType;
		private SignalType m_maskingSignalType;
		private int m_showMode;

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The disposing flag is ignored, so cleanup is the same on both paths.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this.Cleanup();
		}

		public void Dispose()
        {
			this.Dispose(true);
			// Cleanup has already run here, so the finalizer is skipped.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
		#endregion
	}
}
