/*
 * Keeps a single-side HIT calibration in two native blocks: a product-data header and a data block
 * that is read and written at fixed byte offsets. The constructor hands the offsets to the base
 * class, and Load copies the stored tube value, microphone value, their time and the device serial
 * into the base store. The setters for the coupler, tone-sweep and equalization curves, and
 * SetCalValue, write scaled values straight into the data block and stamp times there. Import
 * copies base values back into the block and then saves. Dispose frees the native blocks, and
 * drops the managed arrays and equalization only on a disposing call.
 */
using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;

namespace Hardware.CommonHardware
{
    public unsafe class HitCalibration : BaseRemHitCalibration, IHitCalibration, IRemHitCalibration, IDisposable
    {
        #region Fields

        private IHardware m_hardware;
        /// <summary>
        /// Only its m_size field is read, and Load uses it to set m_isValid.
        /// </summary>
        private CProductDataHeaderEx* m_hitProductDataHeader;

        private bool m_isValid;
        /// <summary>
        /// Every setter dereferences this block without a check, so they may be used only after
        /// Load and before Dispose.
        /// </summary>
        private bh* m_data;
        private GainPoint[] m_couplerCalibration;
        private GainPoint[] m_toneSweepCorrections;
        private GainPoint[] m_levelSweepCorrections;
        private double m_baseRefOffset;
        private double m_baseCouplerOffset;
        private IEqualization m_equalization;
        static GainPoint[] m_defaultReferenceCurve;

        #endregion
        #region Constructors and Destructors


        public HitCalibration(IHardware hardware, double baseRefOffset, double baseTubeOffset)
            :base(baseRefOffset, baseTubeOffset)
        {
            m_hitProductDataHeader = null;

            m_isValid = false;
            m_data = null;
            m_couplerCalibration = null;
            m_toneSweepCorrections = null;
            m_levelSweepCorrections = null;
            m_baseRefOffset = 0.0;
            m_baseCouplerOffset = 0.0;
            m_equalization = null;
            // Must be set before Load, because ReadDeviceSerial reads m_hardware.Device.
            m_hardware = hardware;
            Load();
        }


        #endregion
        #region Methods

        /// <summary>
        /// Takes the calibration out of the native HIT product data: the tube and microphone values
        /// (tenths of a dB at offsets 8 and 10), their time (offset 0) and the device serial. The
        /// blocks start zeroed; the device that reads its product data fills them, and a block
        /// without a header size counts as no calibration.
        /// </summary>
        private void Load()
        {
            m_hitProductDataHeader = (CProductDataHeaderEx*) NativeHeap.New(sizeof(CProductDataHeaderEx));
            m_data = (bh*) NativeHeap.New(sizeof(bh));
            m_isValid = m_hitProductDataHeader->m_size != 0;
            SetDeviceSerial(Earside.Left, ReadDeviceSerial());
            // The time is read as an OLE Automation date double; a stored 0 becomes a null
            // calibration time.
            double time = *(double*) m_data;
            DateTime? calibrationTime = time != 0 ? DateTime.FromOADate(time) : (DateTime?) null;
            // Both values share the single time read above. ReadCalValue takes TubeL from offset 8
            // and Mic from offset 10.
            foreach (var calType in new[] { RemHitCalibrationType.TubeL, RemHitCalibrationType.Mic })
            {
                // Calls base.SetCalValue, not the override, so loading writes nothing back into
                // the block, keeps the stored time and raises no change event.
                base.SetCalValue(Earside.Left, calType, ReadCalValue(calType));
                SetCalibrationTime(Earside.Left, calType, calibrationTime);
            }
        }

        /// <summary>
        /// Managed cleanup for the disposing path; it then runs the native cleanup.
        /// </summary>
        private void _dispose0()
        {
            if (m_couplerCalibration != null)
            {
                m_couplerCalibration = null;
                m_couplerCalibration = null;
            }
            if (m_toneSweepCorrections != null)
            {
                m_toneSweepCorrections = null;
                m_toneSweepCorrections = null;
            }
            if (m_levelSweepCorrections != null)
            {
                m_levelSweepCorrections = null;
                m_levelSweepCorrections = null;
            }
            if (m_equalization != null)
            {
                // The equalization is disposed only if it implements IDisposable; the reference is
                // dropped either way.
                var disposable = m_equalization as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                m_equalization = null;
            }
            _dispose1();
        }

        /// <summary>
        /// Native cleanup, also used on the non-disposing path. Nulling each pointer after freeing
        /// it means a second call frees nothing.
        /// </summary>
        private void _dispose1()
        {
            if (m_data != null)
            {
                Module1.delete(m_data, 1556u);
                m_data = null;
            }
            if (m_hitProductDataHeader != null)
            {
                Module1.delete(m_hitProductDataHeader, 72u);
                m_hitProductDataHeader = null;
            }
        }
        #endregion

        #region IHitCalibration Members

        /// <summary>
        /// Stores levels negated in tenths of a dB from offset 500, count at 494, first and last
        /// frequency at 496 and 498, and the write time at 486. A level of 1.25 is stored as -13
        /// (rounded 12.5 negated). At most 170 points are written, so the coupler area ends before
        /// offset 840.
        /// </summary>
        public virtual GainPoint[] CouplerCalibration
        {
            get { return m_couplerCalibration; }
            set
            {
                // The comparison is by reference, so assigning the same array instance again, even
                // after changing its contents, writes nothing.
                if (m_couplerCalibration != value)
                {
                    m_couplerCalibration = value;
                    if (value != null)
                    {
                        int index = 0;
                        // Guards the do-while, which would otherwise read element 0 of an empty
                        // array.
                        if (0 < value.Length)
                        {
                            // Each point goes at 500 + 2*index. For example, a 3-point array fills
                            // offsets 500, 502 and 504 and writes a count of 3.
                            do
                            {
                                *(short*) ((byte*) m_data + index*2 + 500) = (short) -(short) Module1.froundi(m_couplerCalibration[index].Gain*10.0);
                                checked { index++; }
                            } while (index < m_couplerCalibration.Length && index < 170);
                        }
                        *(short*) ((byte*) m_data + 494) = (short) Math.Min(m_couplerCalibration.Length, 170);
                        // The frequency range is written only when the array has points.
                        if (0 < value.Length)
                        {
                            *(short*) ((byte*) m_data + 496) = (short) value[0].Frequency;
                            *(short*) ((byte*) m_data + 498) = (short) value[value.Length - 1].Frequency;
                        }
                        *(double*) ((byte*) m_data + 486) = DateTime.Now.ToOADate();
                    }
                    else
                    {
                        *(short*) ((byte*) m_data + 494) = 0;
                    }
                }
            }
        }

        public virtual GainPoint[] ToneSweepCalibration
        {
            get { return m_toneSweepCorrections; }
            set
            {
                int index;
                if (m_toneSweepCorrections != value)
                {
                    m_toneSweepCorrections = value;
                    if (value != null)
                    {
                        // The tone sweep keeps at most 0xa9 (169) points, stored at 26 + 2*index
                        // and not negated. With 200 points the count is 169, but the last
                        // frequency still comes from element 199.
                        int count = 0xa9;
                        if (value.Length < 0xa9)
                        {
                            count = value.Length;
                        }
                        *(short*) ((byte*) m_data + 20) = (short) count;
                        if (0 < count)
                        {
                            *(short*) ((byte*) m_data + 22) = (short) m_toneSweepCorrections[0].Frequency;
                            *(short*) ((byte*) m_data + 24) = (short) m_toneSweepCorrections[m_toneSweepCorrections.Length - 1].Frequency;
                        }
                        *(double*) ((byte*) m_data + 12) = DateTime.Now.ToOADate();
                        // Gains are written in tenths of a dB only after the count, frequencies
                        // and time are set.
                        index = 0;
                        // An empty array returns before the loop with count 0.
                        if (0 >= count)
                        {
                            return;
                        }
                        do
                        {
                            *(short*) ((byte*) m_data + index*2 + 26) = (short) Module1.froundi(m_toneSweepCorrections[index].Gain*10.0);
                            checked { index++; }
                        } while (index < count);
                    }
                    else
                    {
                        *(short*) ((byte*) m_data + 20) = 0;
                    }
                }
            }
        }

        public virtual GainPoint[] LevelSweepCalibration
        {
            get { return m_levelSweepCorrections; }
            set
            {
                // Only the managed reference is kept; nothing is written to the native block.
                if (m_levelSweepCorrections != value)
                {
                    m_levelSweepCorrections = value;
                }
            }
        }

        /// <summary>
        /// Writes up to 0x2b (43) frequency/level pairs, four bytes each from offset 843, levels in
        /// hundredths of a dB. Clearing to null sets the native count to 0.
        /// </summary>
        public virtual IEqualization SpeakerEqualization
        {
            get { return m_equalization; }
            set
            {
                EqPoint[] equalizationPoints;
                if (m_equalization != value)
                {
                    if (value == null)
                    {
                        m_equalization = null;
                        *(short*) ((byte*) m_data + 840) = 0;
                    }
                    else
                    {
                        m_equalization = value;
                        // Starts far below any real level, so the first written point always
                        // replaces it.
                        double maxGain = -1000.0;
                        equalizationPoints = value.EqualizationPoints;
                        if (equalizationPoints != null)
                        {
                            int index = 0;
                            int count;
                            // Frequencies go at 843 + 4*index and levels at 845 + 4*index. For
                            // example, index 2 uses offsets 851 and 853. The loop bound works out
                            // to min(Length, 43) on every pass.
                            while (true)
                            {
                                if (equalizationPoints.Length < 0x2b)
                                {
                                    count = equalizationPoints.Length;
                                }
                                else
                                {
                                    count = 0x2b;
                                }
                                if (index >= count)
                                {
                                    break;
                                }
                                *(short*) ((byte*) m_data + index*4 + 843) = (short) equalizationPoints[index].Frequency;
                                *(short*) ((byte*) m_data + index*4 + 845) = (short) Module1.froundi(equalizationPoints[index].Gain*100.0);
                                // Only the written points, at most the first 43, take part in the
                                // maximum.
                                if (equalizationPoints[index].Gain > maxGain)
                                {
                                    maxGain = equalizationPoints[index].Gain;
                                }
                                checked { index++; }
                            }

                            *(short*) ((byte*) m_data + 840) = (short) equalizationPoints.Length;
                            // For a non-empty set, writes the negated largest level in hundredths
                            // at 1015 and the first point's bandwidth, times ten, as one byte at
                            // 842.
                            if (0 < equalizationPoints.Length)
                            {
                                *(short*) ((byte*) m_data + 1015) = (short) Module1.froundi(-maxGain*100.0);
                                *((byte*) m_data + 842) = (byte) Module1.froundi(equalizationPoints[0].Bandwidth.Value*10.0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mic and MicL go to offset 10 and every other type, TubeL included, goes to offset 8. The
        /// side argument is ignored: the value is always stored for the left side, and the method
        /// always returns true.
        /// </summary>
        public override bool SetCalValue(Earside side, RemHitCalibrationType calType, double value)
        {
            switch (calType)
            {
                case RemHitCalibrationType.Mic:
                case RemHitCalibrationType.MicL:
                    *(short*) ((byte*) m_data + 10) = (short) Module1.froundi(value*10.0);
                    break;
                default:
                    *(short*) ((byte*) m_data + 8) = (short) Module1.froundi(value*10.0);
                    break;
            }

            // One value is used for both the block and the base store, so the base time matches
            // what Load would read back from offset 0.
            double now = DateTime.Now.ToOADate();
            *(double*) m_data = now;
            base.SetCalibrationTime(Earside.Left, calType, DateTime.FromOADate(now));
            base.SetCalValue(Earside.Left, calType, value);
            base.OnCalibrationChanged(Earside.Left, calType);
            return true;
        }

        #endregion
        #region Overrides

        public override bool SupportSerial
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing is written if the base import fails. The method then copies the TubeL and MicL
        /// values and the TubeL time (0 when there is none) into the block, raises a change event
        /// and saves. A null result from Save counts as failure.
        /// </summary>
        public override bool Import(string path)
        {
            if (!base.Import(path)) return false;
            *(short*) ((byte*) m_data + 8) = (short) Module1.froundi(GetCalValue(Earside.Left, RemHitCalibrationType.TubeL)*10.0);
            *(short*) ((byte*) m_data + 10) = (short) Module1.froundi(GetCalValue(Earside.Left, RemHitCalibrationType.MicL)*10.0);
            DateTime? calibrationTime = GetCalibrationTime(Earside.Left, RemHitCalibrationType.TubeL);
            double d = calibrationTime.HasValue ? calibrationTime.Value.ToOADate() : 0;
            *(double*) m_data = d;
            OnCalibrationChanged(Earside.Left, RemHitCalibrationType.Speaker_Deprecated);
            bool? saved = Save(Earside.Right);
            return saved.HasValue && saved.Value;
        }

        #endregion

        /// <summary>
        /// Only one side is calibrated, which matches every write above using Earside.Left.
        /// </summary>
        protected override int NumberOfSides
        {
            get { return 1; }
        }

        /// <summary>
        /// Folds MicL onto Mic and leaves every other type unchanged.
        /// </summary>
        protected override RemHitCalibrationType TranslateMicType(RemHitCalibrationType calType)
        {
            RemHitCalibrationType type;
            switch (calType)
            {
                case RemHitCalibrationType.MicL:
                    type = RemHitCalibrationType.Mic;
                    break;
                default:
                    type = calType;
                    break;
            }
            return type;
        }

        private string ReadDeviceSerial()
        {
            // A device without IProductInfo gives an empty serial.
            var info = m_hardware.Device.GetInterface<IProductInfo>();
            return (info != null) ? info.Serial : String.Empty;
        }

        /// <summary>
        /// Reverses the scaling used on write: a stored 125 reads as 12.5. Types other than TubeL,
        /// MicL and Mic read as 0.0.
        /// </summary>
        private double ReadCalValue(RemHitCalibrationType calType)
        {
            switch (calType)
            {
                case RemHitCalibrationType.TubeL:
                    return *(short*) ((byte*) m_data + 8)/10.0;
                case RemHitCalibrationType.MicL:
                case RemHitCalibrationType.Mic:
                    return *(short*) ((byte*) m_data + 10)/10.0;
            }
            return 0.0;
        }

        #region IDisposable Members

        /// <summary>
        /// With disposing true both the managed and native cleanup run; with false only the native
        /// blocks are freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dispose0();
            }
            else
            {
                _dispose1();
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
