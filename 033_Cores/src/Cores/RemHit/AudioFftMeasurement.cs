/*
 * Wraps a native CPixContext pointer as an FFT measurement. Both constructors store the caller's
 * context, and the short one passes 2 as the base channel argument. GetContext returns that same
 * pointer, Filter exposes the base class's multi-filter, and AddFilters attaches nothing.
 */
using System;

using IReader = Common.Interfaces.Core.RemHit.IFftMeasurement;
using Device = Common.Interfaces.Hardware;


namespace Cores.RemHit
{
    /// <summary>
    /// Type of the measurement object
    /// </summary>
    public unsafe class AudioFftMeasurement : Cores.RemHit.FftMeasurement, Common.Interfaces.Core.RemHit.IFftMeasurement
    {
        #region Members

        /// <summary>
        /// Nothing in this class frees this pointer, so the caller must keep the context alive for
        /// as long as the object is used.
        /// </summary>
        protected CPixContext* m_context;

        #endregion
       

        #region Constructor / Destructor

        public AudioFftMeasurement(CPixContext* context, int channel)
            : base(channel)
        {
            m_context = context;
        }

        public AudioFftMeasurement(CPixContext* context)
            : base(2)
        {
            m_context = context;
        }



        #endregion

        #region Methods

        public override CPixContext* GetContext()
        {
            return m_context;
        }

        #endregion


        #region Properties
        public virtual CPixMultiFilter* Filter
        {
            get
            {
                return m_multiFilter;
            }
        }
        #endregion


        #region Overrides

        protected override void AddFilters(CPixMultiFilter* filters)
        {
        }

        #endregion
        
    }
} //namespace Cores.RemHit
