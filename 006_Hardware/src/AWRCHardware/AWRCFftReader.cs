/*
 * Reads FFT data for one core as an FftReader that can be linked to another reader of the same
 * type acting as its master. A reader with a master starts that master after starting itself and
 * stops it before stopping itself, and takes its Latency from it. On thread cleanup only a reader
 * without a master destroys the controls; a reader with a master leaves them in place. The native
 * split channel filter handle starts at zero.
 */
using System.Runtime.InteropServices;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Cores.RemHit;

namespace Hardware.AWRCHardware
{
    public class AWRCFftReader :
        FftReader
    {
        public AWRCFftReader(int core, IFftControl fft, IRoutedHardwareDevice device, IRemHitHardwareOffsets offsets)
            : base(core, fft, device, offsets)
        {
            unsafe
            {
                m_splitChannelFilter = 0;
            }
        }

        /// <summary>
        /// set master
        /// </summary>
        public void SetMaster(AWRCFftReader master)
        {
            m_master = master;
        }

        /// <summary>
        /// set slave
        /// </summary>
        public void SetSlave(AWRCFftReader slave)
        {
            m_slave = slave;
        }

        #region IFftReader

        /// <summary>
        /// Deactivate
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Start
        /// </summary>
        public override void Start()
        {
            // Nothing happens when m_isRunning is already set, so a repeated Start neither
            // restarts this reader nor calls the master again.
            if (!m_isRunning)
            {
                base.Start();

                if (m_master != null)
                {
                    m_master.Start();
                }
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public override void Stop()
        {
            // Stop reverses the order used by Start: the master is stopped before this reader, and
            // only while m_isRunning is set.
            if (m_isRunning)
            {
                if (m_master != null)
                {
                    m_master.Stop();
                }

                base.Stop();
            }
        }

        /// <summary>
        /// Latency
        /// </summary>
        public override double Latency
        {
            get
            {
                double latency;
                // A slave reports its master's latency, and that master in turn defers to its own
                // master if it has one.
                if (m_master != null)
                {
                    latency = m_master.Latency;
                }
                else
                {
                    latency = base.Latency;
                }

                return latency;
            }
        }

        #endregion

        #region FftReader

        /// <summary>
        /// OnThreadCleanup
        /// </summary>
        protected override void OnThreadCleanup()
        {
            // A slave's cleanup does nothing, so the controls are destroyed only by a reader that
            // has no master.
            if (!IsSlave)
            {
                DestroyControls();
            }
        }

        /// <summary>
        /// IsCreated
        /// </summary>
        protected bool IsCreated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_isCreated; }
        }

        #endregion

        #region Members

        /// <summary>
        /// Set through SetMaster; when non-null, this reader is a slave and forwards Start, Stop
        /// and Latency to it.
        /// </summary>
        private AWRCFftReader m_master;

        /// <summary>
        /// Set through SetSlave; only IsMaster reads it.
        /// </summary>
        private AWRCFftReader m_slave;

        /// <summary>
        /// Native array of the split channel filters; 0 when there is none.
        /// </summary>
        private nint m_splitChannelFilter;

        /// <summary>
        /// IsMaster
        /// </summary>
        private bool IsMaster
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_slave != null; }
        }

        /// <summary>
        /// IsSlave
        /// </summary>
        private bool IsSlave
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_master != null; }
        }

        /// <summary>
        /// GetFilter
        /// </summary>
        unsafe private CPixMultiFilter* GetFilter(int i)
        {
            return (CPixMultiFilter*)Module1.fa(m_splitChannelFilter, i);
        }

        #endregion
    }
}
