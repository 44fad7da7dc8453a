/*
 * Base for FFT readers that adds automatic probe-gain ranging to FftMeasurement. After each block
 * of new FFT or sample data, RangeGain reads the average level from the gain-control filter. It
 * then steps ProbeGain up or down through the device's ProbeGains list, as far as the mode flags
 * of the fft control allow. Every gain change records a switching time that pauses ranging for a
 * while, and a step down also needs the level to stay high for over a second. AddFilter builds an
 * optional IIR filter on first use, and Stop releases it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using IReader = Common.Interfaces.Core.RemHit.IFftMeasurement;
using Device = Common.Interfaces.Hardware;


namespace Cores.RemHit
{
	public abstract unsafe partial class BaseFftReader
		: FftMeasurement
		, Common.Interfaces.Core.RemHit.IMeasurement
		, Common.Interfaces.Core.RemHit.IRmsStreamMeasurement
		, Common.Interfaces.Core.RemHit.ISampleStreamMeasurement
	{
		protected int					m_core;
		protected Common.Interfaces.Core.RemHit.IFftControl					m_fft;
		protected Common.Interfaces.Hardware.IRoutedHardwareDevice			m_device;
		protected Common.Interfaces.Hardware.IRemHitHardwareDevice			m_remHitDevice;
		/// <summary>
		/// Offset for the step-down path: RangeGain only considers lowering the gain once the
		/// average level reaches this value plus 6.
		/// </summary>
		protected double								m_nextGainUpStep;
		/// <summary>
		/// Start of the current high-level period. It is reset whenever the level is below the
		/// step-down threshold, so the level must stay above it for more than 1000 ms.
		/// </summary>
		protected System.DateTime					m_gainRangeUpTime;
		/// <summary>
		/// Set on every ProbeGain change. RangeGain does nothing until InputBufferLength / 2
		/// milliseconds have passed since then.
		/// </summary>
		protected System.DateTime					m_gainSwitchingTime;
		protected CGainControlFilter*			m_gainControlFilter;

		/// <summary>
		/// Created by the first AddFilter call. Later calls add sections to the same filter.
		/// </summary>
		protected CIIRFilter*					m_iirFilter;

		public BaseFftReader(
					int core
				,	Common.Interfaces.Core.RemHit.IFftControl fft
				,	Common.Interfaces.Hardware.IRoutedHardwareDevice device
				,	Common.Interfaces.Hardware.IRemHitHardwareOffsets offsets
				)
			: base(2)
		{
			m_core = core;
			m_fft = fft;
			m_device = device;

			m_gainControlFilter = null;
			m_iirFilter = null;

			// If anything below throws, failed is still true, so the finally block disposes the
			// base and the exception then propagates.
			bool failed = true;
			try
			{
				m_remHitDevice = m_device.GetInterface<Device.IRemHitHardwareDevice>();

				// The core number doubles as the ear side.
				m_earside = (Common.Interfaces.Enums.Earside)core;
				m_offsets = offsets;

				// Taken from the fft control and later used by InvokeError to marshal errors.
				Dispatcher = m_fft.Dispatcher;

				m_gain[1] = -1; //Init with invalid value for change detection
				m_gain[0] = 0;

				failed = false;
			}
			finally
			{
				if(failed) {
					base.Dispose(true);
				}
			} // finally
		}

		public override void Stop()
		{
			base.Stop();

            if(m_iirFilter != null) {
		        pix_IIR_Release(m_iirFilter);
            }

            // Keeps this object alive until the native release call has returned.
            GC.KeepAlive(this);
        }

        /// <summary>Adds a section to the IIR filter in front of the analysis (released on Stop).</summary>
        public void AddFilter(Common.Interfaces.Core.RemHit.FilterType filter, int frequency, double gain, double bandwidthOrQ, bool isQ)
        {
            if(m_iirFilter == null) {
                m_iirFilter = CIIRFilter.Create(GetContext());
            }
            pix_IIR_AddFilter(m_iirFilter, (int)filter, frequency, gain, bandwidthOrQ, isQ);
        }

        #region FFTReader ... Properties

        public virtual double ProbeGain {
            get
            {
                return m_gain[1];
            }
            set
            {
                SetGain(1, value);
                // Stamping the time here also covers manual changes, so RangeGain waits half an
                // input buffer before judging the level under the new gain.
                m_gainSwitchingTime = System.DateTime.Now;
            }
        }

		public virtual double ReferenceGain {
            get
            {
                // Reads m_gain[0], which the constructor sets to 0.
                return m_gain[0];
            }
            set {

            }
		}


		#endregion

		#region FFTReader ... event controls

		protected override void CreateControls()
		{
		}

		protected override void DestroyControls()
		{
		}

		/// <summary>
		/// Raised if Fft data is ready
		/// </summary>
		protected override void OnNewFftData()
		{
			base.OnNewFftData();

			// Gain ranging runs after the base has handled each new block.
			RangeGain();
		}

		protected override void OnNewSampleData()
		{
			base.OnNewSampleData();

			RangeGain();
		}

		protected void RangeGain()
		{
			// Serialises ranging between the FFT and sample callbacks.
			lock(this)
			{
				if(m_remHitDevice == null) { //if no gain settings return nothing
					return;
				} // if

				if(m_remHitDevice.ProbeGains == null) { //if no gain settings return nothing
					return;
				} // if

				// The field starts at DateTime.MinValue, so the very first call is never held
				// back.
				TimeSpan switchDiff = System.DateTime.Now.Subtract(m_gainSwitchingTime);
				if(switchDiff.TotalMilliseconds < InputBufferLength / 2) {
					return;
				} // if

				double averageLevel = pix_GainControl_AverageDataLevel(m_gainControlFilter, 1);


				// Levels from 0.3 up to m_nextGainUpStep + 6 leave the gain unchanged.
				if(averageLevel < 0.3)
				{ //increase gain if level is too low
					if(((int)m_fft.ProbeGainControlMode  & (int)Common.Interfaces.Core.RemHit.GainControlMode.AutoIncrease) == 0) {
						return;
					} // if

					// IndexOf gives -1 for a gain not in the list, so that case steps up to the
					// first entry. For example, with the list [0, 10, 20] and a current gain of
					// 10, the index is 1 and the new gain is 20.
					int index = m_remHitDevice.ProbeGains.IndexOf(m_gain[1]);
					if(index >= m_remHitDevice.ProbeGains.Count - 1) {
						return;
					} // if

					ProbeGain = m_remHitDevice.ProbeGains[index + 1];
				} else {
					//check if next upper gain step produces adc clipping
					if(averageLevel < (m_nextGainUpStep + 6) )
					{
						m_gainRangeUpTime = System.DateTime.Now; //reset timer
						return;
					} // if

					if(((int)m_fft.ProbeGainControlMode  & (int)Common.Interfaces.Core.RemHit.GainControlMode.AutoDecrease) == 0)
					{
						return;
					} // if

					TimeSpan timeDiff = System.DateTime.Now.Subtract(m_gainRangeUpTime);
					
					if(timeDiff.TotalMilliseconds > 1000)
					{ //if clipping condition is evident for 1 sec
						int index = m_remHitDevice.ProbeGains.IndexOf(m_gain[1]);

						// The gain is already the lowest, or it is not in the list.
						if(index <= 0) {
							return;
						} // if

						// Without AllowAutoDecreaseHighGain, automatic steps down only land on
						// gains of 0 or less. For example, with the list [-10, 0, 10, 20], a gain
						// of 20 stays put because the next step is 10, while a gain of 10 may drop
						// to 0.
						if(m_remHitDevice.ProbeGains[index - 1] > 0
							&& ((int)m_fft.ProbeGainControlMode  & (int)Common.Interfaces.Core.RemHit.GainControlMode.AllowAutoDecreaseHighGain) == 0)
						{
							GC.KeepAlive(this);
							return;
						} // if

						ProbeGain = (double)m_remHitDevice.ProbeGains[index - 1];
						GC.KeepAlive(this);
						return;
					} // if
				}  //else

				GC.KeepAlive(this);
            } // lock
		}
        

		/// Raise an error
        protected override void InvokeError(
                    uint code
				,	string message
				)
		{
			if(Dispatcher != null) {
				// Queued asynchronously, so InvokeDeviceError runs on the dispatcher's thread
				// rather than the caller's.
				Dispatcher.BeginInvoke(new Action<uint, string>(m_device.InvokeDeviceError), code, message);
			} // if

			GC.KeepAlive(this);
		}
		#endregion

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(
					[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			base.Dispose(disposing);
		}
    } // class BaseFftReader

} //namespace Cores.RemHit
