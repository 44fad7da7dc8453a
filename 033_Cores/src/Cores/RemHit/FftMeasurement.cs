/*
 * Runs a native multi filter for one input channel and turns its callbacks into managed events.
 * Start builds the filter, pins a callback delegate and hands the delegate's function pointer to
 * the engine. The engine then calls OnDataReady on its own thread with the kind of data that is
 * ready. The matching reader copies the values out, subtracts the stored gains and passes the
 * arrays to Deliver, which posts them to the Dispatcher when one is set and otherwise calls the
 * listeners on the engine thread. Stop and Dispose free the filter and the callback handle, so the
 * next Start creates both again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.RemHit
{
    /// <summary>
    /// Base of the FFT readers: a multi filter of the PixAudio engine analyses the input (FFT,
    /// RMS and sample stream). When the engine reports new data it is read, corrected by the
    /// gains (index 0 reference, 1 probe) and handed out on the dispatcher.
    /// </summary>
    public abstract unsafe class FftMeasurement : IDisposable
    {
        /// <summary>
        /// Gains per input, index 0 reference and 1 probe. They are kept here so that values set
        /// before the filter exists are pushed to it when Start creates it.
        /// </summary>
        protected double[] m_gain = new double[2];
        /// <summary>
        /// The side passed with every delivery. Deliver copies it into a local at hand-out time, so
        /// a posted call carries the value it had then.
        /// </summary>
        protected Earside m_earside;
        protected IRemHitHardwareOffsets m_offsets;
        protected CPixMultiFilter* m_multiFilter;
        /// <summary>
        /// The running flag gates the callbacks. The created flag marks that the filter and the
        /// pinned callback exist; Stop clears it by releasing them.
        /// </summary>
        protected bool m_isRunning;
        protected bool m_isCreated;

        private int m_channel;
        private int m_minFrequency = 100;
        private int m_maxFrequency = 10000;
        private int m_octaveDivider = 12;
        private bool m_fillEmptyBins;
        private int m_transformsPerSecond = 10;
        private bool m_isEnabled = true;

        private NewMeasurementDataDelegate m_newDataAvailable;
        private RmsStreamDataDelegate m_newRmsDataAvailable;
        private SampleStreamDataDelegate m_newSampleDataAvailable;

        /// <summary>
        /// The delegate is held in a field and in a GCHandle so the garbage collector cannot
        /// collect it while the engine still holds its function pointer.
        /// </summary>
        private DataReadyCallback m_dataReady;
        private GCHandle m_dataReadyHandle;

        /// <summary>What the engine has new: 0 FFT bands, 1 RMS values, 2 samples.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DataReadyCallback(int kind);

        /// <summary>
        /// Size of the buffers that each read passes to the engine, together with this count as
        /// their capacity.
        /// </summary>
        private const int c_capacity = 1024;

        protected FftMeasurement(int channel)
        {
            m_channel = channel;
        }

        #region Properties

        public virtual int MinFrequency { get => m_minFrequency; set => m_minFrequency = value; }
        public virtual int MaxFrequency { get => m_maxFrequency; set => m_maxFrequency = value; }
        public virtual int OctaveDivider { get => m_octaveDivider; set => m_octaveDivider = value; }
        public virtual bool FillEmptyBins { get => m_fillEmptyBins; set => m_fillEmptyBins = value; }
        public virtual int TransformsPerSecond { get => m_transformsPerSecond; set => m_transformsPerSecond = value; }
        public virtual int Channel { get => m_channel; set => m_channel = value; }
        public virtual Dispatcher Dispatcher { get; set; }

        /// <summary>Input buffer length of the engine [ms].</summary>
        public virtual int InputBufferLength { get; set; } = 400;

        /// <summary>
        /// Returns 0 until Start has created the filter, and again after Stop or Dispose has
        /// released it.
        /// </summary>
        public virtual double Latency => m_multiFilter != null ? m_multiFilter->Latency : 0.0;

        public virtual bool IsRunning => m_isRunning;

        /// <summary>While disabled no data is handed out.</summary>
        public virtual bool IsEnabled { get => m_isEnabled; set => m_isEnabled = value; }

        /// <summary>
        /// Gain of the reference (0) or probe (1) input; the readings are corrected by it.
        /// </summary>
        protected void SetGain(int index, double gain)
        {
            // The gain is stored first so that one set while no filter exists is still applied by
            // Start; when a filter exists it is forwarded at once.
            m_gain[index] = gain;
            if (m_multiFilter != null)
                m_multiFilter->SetGain(index, gain);
        }

        public virtual CPixContext* GetContext()
        {
            return CPixAudio.getContext();
        }

        #endregion

        #region Events

        public virtual event NewMeasurementDataDelegate NewDataAvailable
        {
            add => m_newDataAvailable += value;
            remove => m_newDataAvailable -= value;
        }

        public virtual event RmsStreamDataDelegate NewRmsDataAvailable
        {
            add => m_newRmsDataAvailable += value;
            remove => m_newRmsDataAvailable -= value;
        }

        public virtual event SampleStreamDataDelegate NewSampleDataAvailable
        {
            add => m_newSampleDataAvailable += value;
            remove => m_newSampleDataAvailable -= value;
        }

        #endregion

        #region Start / Stop

        /// <summary>
        /// Creates the multi filter on first start, lets the reader add it to its input and
        /// starts the analysis.
        /// </summary>
        public virtual void Start()
        {
            // A second Start while running does nothing.
            if (m_isRunning)
                return;

            // Because Stop releases the filter, this block runs on every Start that follows a
            // Stop, not only on the first one.
            if (!m_isCreated)
            {
                m_dataReady = OnDataReady;
                m_dataReadyHandle = GCHandle.Alloc(m_dataReady);
                // The filter is created with the channel, transform rate and input buffer length
                // as they stand now, so changing these later takes effect only at the next
                // creation.
                m_multiFilter = CPixMultiFilter.Create(GetContext(), m_channel, m_transformsPerSecond, InputBufferLength,
                    Marshal.GetFunctionPointerForDelegate(m_dataReady));
                // Pushes the stored gains, so SetGain calls made before Start take effect.
                m_multiFilter->SetGain(0, m_gain[0]);
                m_multiFilter->SetGain(1, m_gain[1]);
                // Controls are created before the derived class adds its filters, and
                // OnThreadCleanup destroys them after Stop.
                CreateControls();
                AddFilters(m_multiFilter);
                m_isCreated = true;
            }

            m_multiFilter->Start();
            m_isRunning = true;
            GC.KeepAlive(this);
        }

        public virtual void Stop()
        {
            if (!m_isRunning)
                return;

            // The flag is cleared before the engine is stopped, so a callback that still arrives
            // in the meantime returns at once in OnDataReady.
            m_isRunning = false;
            m_multiFilter->Stop();
            OnThreadCleanup();
            // Releasing here means that Deactivate, which only calls Stop, also frees the native
            // filter.
            release();
        }

        public virtual void Deactivate()
        {
            Stop();
        }

        #endregion

        #region Overridables

        protected abstract void AddFilters(CPixMultiFilter* filters);

        protected virtual void CreateControls()
        {
        }

        protected virtual void DestroyControls()
        {
        }

        /// <summary>Runs when the analysis has stopped.</summary>
        protected virtual void OnThreadCleanup()
        {
            DestroyControls();
        }

        /// <summary>
        /// Reads the FFT bands of reference (input) and probe (output), less their gains.
        /// </summary>
        protected virtual void OnNewFftData()
        {
            // The three buffers live on the engine thread's stack and are gone when the method
            // returns; only the copied points leave it.
            int* frequencies = stackalloc int[c_capacity];
            double* reference = stackalloc double[c_capacity];
            double* probe = stackalloc double[c_capacity];

            // Only the count from the reference call sizes the result. The probe call writes its
            // levels, and writes its band frequencies again, into buffers of the same capacity.
            int count = m_multiFilter->GetBands(0, m_minFrequency, m_maxFrequency, m_octaveDivider, m_fillEmptyBins, frequencies, reference, c_capacity);
            m_multiFilter->GetBands(1, m_minFrequency, m_maxFrequency, m_octaveDivider, m_fillEmptyBins, frequencies, probe, c_capacity);

            ProbePoint[] points = new ProbePoint[count];
            // Each level is reduced by the gain of its input: a reference band of 74.0 with gain
            // 2.5 becomes Input 71.5.
            for (int i = 0; i < count; i++)
                points[i] = new ProbePoint(frequencies[i], reference[i] - m_gain[0], probe[i] - m_gain[1]);

            Deliver(m_newDataAvailable, points);
        }

        /// <summary>
        /// Reads the RMS values of reference and probe, less their gains.
        /// </summary>
        protected virtual void OnNewRmsData()
        {
            StreamRmsPoint[] points = new StreamRmsPoint[c_capacity];
            // Pins the array so the engine can write into it. ReadRms returns how many entries it
            // filled, and the array is cut to that length: 1024 slots with 3 filled become an
            // array of 3.
            fixed (StreamRmsPoint* p = points)
                Array.Resize(ref points, m_multiFilter->ReadRms(p, c_capacity));
            for (int i = 0; i < points.Length; i++)
            {
                // The same correction as for the FFT bands: each RMS level less the gain of its
                // own input.
                points[i].ReferenceRms -= m_gain[0];
                points[i].ProbeRms -= m_gain[1];
            }

            Deliver(m_newRmsDataAvailable, points);
        }

        protected virtual void OnNewSampleData()
        {
            SampleStreamPoint[] points = new SampleStreamPoint[c_capacity];
            fixed (SampleStreamPoint* p = points)
                Array.Resize(ref points, m_multiFilter->ReadSamples(p, c_capacity));

            Deliver(m_newSampleDataAvailable, points);
        }

        /// <summary>
        /// Receives the exceptions caught in the callback, with code 0; the base ignores them.
        /// </summary>
        protected virtual void InvokeError(uint code, string message)
        {
        }

        #endregion

        /// <summary>
        /// Called on the engine's thread.
        /// </summary>
        private void OnDataReady(int kind)
        {
            // Drops callbacks that arrive after Stop or Dispose, or before Start has set the flag.
            if (!m_isRunning)
                return;

            try
            {
                // A kind other than 0, 1 or 2 is ignored.
                switch (kind)
                {
                    case 0:
                        OnNewFftData();
                        break;
                    case 1:
                        OnNewRmsData();
                        break;
                    case 2:
                        OnNewSampleData();
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the readers, and from listeners called synchronously, end here,
                // so none leaves the callback into the engine thread.
                InvokeError(0, e.Message);
            }
        }

        /// <summary>
        /// Hands the points to the listeners on the dispatcher, or at once without one.
        /// </summary>
        private void Deliver<T>(Delegate handlers, T[] points)
        {
            // With no subscriber, or with the measurement disabled, the data just read is
            // discarded.
            if (handlers == null || !m_isEnabled)
                return;

            Earside earside = m_earside;
            // BeginInvoke posts the call and returns, so listeners run later on the dispatcher
            // thread. Without a dispatcher, DynamicInvoke runs them on the engine thread before
            // the callback returns.
            if (Dispatcher != null)
                Dispatcher.BeginInvoke(handlers, earside, points);
            else
                handlers.DynamicInvoke(earside, points);
        }

        private void release()
        {
            // Stops and deletes the filter and nulls the pointer, so Latency and SetGain see no
            // filter and a repeated release skips this block.
            if (m_multiFilter != null)
            {
                m_multiFilter->Stop();
                CAudCoreCalls.Delete(m_multiFilter);
                m_multiFilter = null;
            }

            // This check keeps a release without a prior creation, or a second release, from
            // freeing the handle twice.
            if (m_dataReadyHandle.IsAllocated)
                m_dataReadyHandle.Free();

            m_isCreated = false;
            GC.KeepAlive(this);
        }

        ~FftMeasurement()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is cleared first so callbacks arriving during release hand out nothing.
            // Unlike Stop, this path does not run OnThreadCleanup.
            m_isRunning = false;
            release();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
