/*
 * Abstract base for a measurement reader bound to a core index and a hardware device, which
 * subclasses run against an unmanaged audio device pointer. Activate stores that pointer and
 * Deactivate stops the reader and clears it. Three multicast delegates carry FFT points, RMS
 * stream points and sample stream points. Subclasses call the protected Invoke methods, which
 * queue delivery on the Dispatcher when there is one, or call the raise methods directly
 * otherwise. The raise methods fire only while IsRunning is true, and disposal calls Stop on both
 * the explicit and the finalizer path.
 */
namespace Cores.RemHit {

	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Core.RemHit;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Hardware;
	using System.Windows.Threading;
	using System.Runtime.Remoting.Messaging;

	public abstract class IFftReader : IMeasurement, IRmsStreamMeasurement, ISampleStreamMeasurement, IDisposable {
		protected int m_core;
		protected IHardwareDevice m_hwDevice;
		/// <summary>
		/// Null until Activate and again after Deactivate.
		/// </summary>
		unsafe protected CPixAudioDevice* m_pixAudioDevice;
		protected Earside m_earside;
		protected NewMeasurementDataDelegate m_fftNewDataDelegate;
		protected RmsStreamDataDelegate m_rmsStreamDataDelegate;
		protected SampleStreamDataDelegate m_sampleStreamDataDelegate;
		public abstract Dispatcher Dispatcher {
			get;
		}

		public IFftReader(int core, IHardwareDevice device) {
			this.m_core = core;
			this.m_hwDevice = device;
		}

		void ts() {
			this.Stop();
		}

		/// <summary>
		/// Only records the device; it does not start measuring.
		/// </summary>
		virtual unsafe public void Activate(CPixAudioDevice* audioDevice) {
			this.m_pixAudioDevice = audioDevice;
		}

		/// <summary>
		/// Stop runs before the pointer is cleared, so a subclass Stop still sees the device.
		/// </summary>
		virtual unsafe public void Deactivate() {
			this.Stop();
			this.m_pixAudioDevice = null;
		}

		#region measurement interface

		// Attributes
		public Earside Earside {
			get {
				return m_earside;
			}
			set {
				m_earside = value;
			}
		}

		public abstract void PrepareStart();
		public abstract void Start();
		public abstract void Stop();

		public abstract bool IsRunning {
			// U1 marshals the bool as a single byte for interop callers.
			[return: MarshalAs(UnmanagedType.U1)]
			get;
		}

		public abstract int TransformsPerSecond {
			get;
			set;
		}

		public abstract double ProbeGain {
			get;
			set;
		}

		public abstract double ReferenceGain {
			get;
			set;
		}

		public abstract double Latency {
			get;
		}

		/// <summary>
		/// No-op by default; subclasses that keep frequency bins override it.
		/// </summary>
		virtual public void UpdateBins() { }

		virtual public void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ, [MarshalAs(UnmanagedType.U1)] bool isQ) { }

		// Properties
		virtual public double SampleLength {
			// The base reader reports zero and ignores writes.
			get {
				return 0;
			}
			set { }
		}

		virtual public double SampleDelay {
			get {
				return 0;
			}
			set { }
		}

		virtual public event NewMeasurementDataDelegate NewDataAvailable {
			add {
				this.m_fftNewDataDelegate += value;
			}
			remove {
				this.m_fftNewDataDelegate -= value;
			}
		}

		virtual public void raise_NewDataAvailable(Earside earside, ProbePoint[] points) {
			// IsRunning is checked here as well because a call queued with BeginInvoke can run
			// after Stop, and such late data is then dropped.
			if (IsRunning && m_fftNewDataDelegate != null && m_fftNewDataDelegate.GetInvocationList().Length > 0) {
				this.m_fftNewDataDelegate(earside, points);
			}
		}

		virtual public event RmsStreamDataDelegate NewRmsDataAvailable {
			add {
				this.m_rmsStreamDataDelegate += value;
			}
			remove {
				this.m_rmsStreamDataDelegate -= value;
			}
		}

		virtual public void raise_NewRmsDataAvailable(Earside earside, StreamRmsPoint[] points) {
			if (IsRunning && m_rmsStreamDataDelegate != null && m_rmsStreamDataDelegate.GetInvocationList().Length > 0) {
				this.m_rmsStreamDataDelegate(earside, points);
			}
		}
		virtual public event SampleStreamDataDelegate NewSampleDataAvailable {
			add {
				this.m_sampleStreamDataDelegate += value;
			}
			remove {
				this.m_sampleStreamDataDelegate -= value;
			}
		}

		virtual public void raise_NewSampleDataAvailable(Earside earside, SampleStreamPoint[] points) {
			if (IsRunning && m_sampleStreamDataDelegate != null && m_sampleStreamDataDelegate.GetInvocationList().Length > 0) {
				this.m_sampleStreamDataDelegate(earside, points);
			}
		}
		#endregion measurement interface

		/// <summary>
		/// Errors go to the hardware device's InvokeDeviceError asynchronously on the Dispatcher;
		/// with no Dispatcher the error is not reported.
		/// </summary>
		protected void InvokeError(uint code, string message) {
			if (this.Dispatcher != null) {
				this.Dispatcher.BeginInvoke(new Action<uint, string>(m_hwDevice.InvokeDeviceError), code, message);
			}
		}

		/// <summary>
		/// Unlike the RMS and sample variants, there is no running or subscriber pre-check here, so
		/// the raise method does all the filtering.
		/// </summary>
		protected void InvokeNewDataAvailable(Earside earside, ProbePoint[] data) {
			if (this.Dispatcher != null) {
				this.Dispatcher.BeginInvoke(new Action<Earside, ProbePoint[]>(raise_NewDataAvailable), m_earside, data);
			} else {
				raise_NewDataAvailable(earside, data);
			}
		}

		protected void InvokeNewRmsStreamData(Earside earside, StreamRmsPoint[] data) {
			// The pre-check avoids queueing work when nothing listens or the reader is stopped;
			// the raise method checks again when the call actually runs.
			if (IsRunning && m_rmsStreamDataDelegate != null) {
				if (this.Dispatcher != null) {
					this.Dispatcher.BeginInvoke(new Action<Earside, StreamRmsPoint[]>(raise_NewRmsDataAvailable), m_earside, data);
				} else {
					raise_NewRmsDataAvailable(earside, data);
				}
			}
		}

		protected void InvokeNewSampleStreamData(Earside earside, SampleStreamPoint[] data) {
			if (IsRunning && m_sampleStreamDataDelegate != null) {
				if (this.Dispatcher != null) {
					this.Dispatcher.BeginInvoke(new Action<Earside, SampleStreamPoint[]>(raise_NewSampleDataAvailable), m_earside, data);
				} else {
					raise_NewSampleDataAvailable(earside, data);
				}
			}
		}

		#region dispose interface

		~IFftReader() {
			this.Dispose(false);
		}

		[HandleProcessCorruptedStateExceptions]
		virtual protected void Dispose([MarshalAs(UnmanagedType.U1)] bool p) {
			if (p) {
				Stop();
			} else {
				ts();
			}
		}

		public void Dispose() {
			this.Dispose(true);
			// Suppressing finalization keeps the finalizer from calling Stop a second time after
			// an explicit Dispose.
			GC.SuppressFinalize(this);
		}

		#endregion dispose interface
	}
}
