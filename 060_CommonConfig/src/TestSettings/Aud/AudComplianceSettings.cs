using System.Collections.Generic;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Aud
{
    /// <summary>
    /// Limits of the audiometry protocol compliance checks (ISO 8253-1 style): required
    /// frequencies, allowed differences and masking ranges in dB, and the share of skipped points
    /// in percent.
    /// </summary>
    public class AudComplianceSettings : Settings
    {
        private AsyncObservableCollection<int> m_requiredFrequenciesAC = new AsyncObservableCollection<int> { 250, 500, 1000, 2000, 4000, 8000 };
        private AsyncObservableCollection<int> m_requiredFrequenciesBC = new AsyncObservableCollection<int> { 500, 1000, 2000, 4000 };
        private AsyncObservableCollection<int> m_requiredFrequenciesFF = new AsyncObservableCollection<int> { 500, 1000, 2000, 4000 };
        private Dictionary<int, bool> m_requireInterOctaveLevels = new Dictionary<int, bool> { { 750, true }, { 1500, true }, { 3000, true }, { 6000, true } };
        private Dictionary<int, int> m_minMaskingLevels = new Dictionary<int, int> { { 250, 10 }, { 500, 10 }, { 1000, 10 }, { 2000, 10 }, { 4000, 10 } };
        private int m_iorMaxAllowedIntensity = 20;
        private int m_psaMaximumAllowed = 10;
        private int m_bnAllowedDifference = 10;
        private bool m_bnMaskedThreshold = true;
        private int m_effectiveMaskingMinimumAC = 10;
        private int m_effectiveMaskingMaximumAC = 50;
        private int m_maskingDifferencePhones = 40;
        private int m_maskingDifferenceInserts = 55;
        private int m_bcMaskingRequired = 10;
        private int m_maximumTEBC = 60;
        private int m_srtMaskingExceeds = 40;
        private int m_wrMaskingExceeds = 40;
        private int m_srtMinLevel = 10;
        private int m_wrMinLevel = 10;
        private int m_srtMaxLevel = 40;
        private int m_wrMaxLevel = 40;
        private int m_etdntPureTone = 20;
        private int m_etdntSpeech = 20;

        public AsyncObservableCollection<int> RequiredFrequenciesAC
        {
            get => m_requiredFrequenciesAC;
            set => SetProperty(value, ref m_requiredFrequenciesAC);
        }

        public AsyncObservableCollection<int> RequiredFrequenciesBC
        {
            get => m_requiredFrequenciesBC;
            set => SetProperty(value, ref m_requiredFrequenciesBC);
        }

        public AsyncObservableCollection<int> RequiredFrequenciesFF
        {
            get => m_requiredFrequenciesFF;
            set => SetProperty(value, ref m_requiredFrequenciesFF);
        }

        /// <summary>Inter-octave frequencies, each checked when its flag is set.</summary>
        public Dictionary<int, bool> RequireInterOctaveLevels
        {
            get => m_requireInterOctaveLevels;
            set => SetProperty(value, ref m_requireInterOctaveLevels);
        }

        /// <summary>Threshold gap between neighbouring octaves that requires the inter-octave frequency.</summary>
        public int IORMaxAllowedIntensity
        {
            get => m_iorMaxAllowedIntensity;
            set => SetProperty(value, ref m_iorMaxAllowedIntensity);
        }

        /// <summary>Largest allowed gap between PTA and SRT.</summary>
        public int PSAMaximumAllowed
        {
            get => m_psaMaximumAllowed;
            set => SetProperty(value, ref m_psaMaximumAllowed);
        }

        /// <summary>Air-bone gap from which bone conduction is needed on the second ear.</summary>
        public int BNAllowedDifference
        {
            get => m_bnAllowedDifference;
            set => SetProperty(value, ref m_bnAllowedDifference);
        }

        /// <summary>Whether bone conduction beyond the allowed difference must be masked.</summary>
        public bool BN_MaskedThreshold
        {
            get => m_bnMaskedThreshold;
            set => SetProperty(value, ref m_bnMaskedThreshold);
        }

        public int EffectiveMaskingMinimumAC
        {
            get => m_effectiveMaskingMinimumAC;
            set => SetProperty(value, ref m_effectiveMaskingMinimumAC);
        }

        public int EffectiveMaskingMaximumAC
        {
            get => m_effectiveMaskingMaximumAC;
            set => SetProperty(value, ref m_effectiveMaskingMaximumAC);
        }

        /// <summary>Interaural difference from which masking is needed with phones.</summary>
        public int MaskingDifferencePhones
        {
            get => m_maskingDifferencePhones;
            set => SetProperty(value, ref m_maskingDifferencePhones);
        }

        /// <summary>Interaural difference from which masking is needed with inserts.</summary>
        public int MaskingDifferenceInserts
        {
            get => m_maskingDifferenceInserts;
            set => SetProperty(value, ref m_maskingDifferenceInserts);
        }

        /// <summary>Air-bone gap on the test ear from which bone conduction must be masked.</summary>
        public int BCMaskingRequired
        {
            get => m_bcMaskingRequired;
            set => SetProperty(value, ref m_bcMaskingRequired);
        }

        /// <summary>Largest acceptable air-bone difference on the test ear.</summary>
        public int MaximumTEBC
        {
            get => m_maximumTEBC;
            set => SetProperty(value, ref m_maximumTEBC);
        }

        /// <summary>Smallest masking difference on the non-test ear, per frequency.</summary>
        public Dictionary<int, int> MinMaskingLevels
        {
            get => m_minMaskingLevels;
            set => SetProperty(value, ref m_minMaskingLevels);
        }

        public int SRTMaskingExceeds
        {
            get => m_srtMaskingExceeds;
            set => SetProperty(value, ref m_srtMaskingExceeds);
        }

        public int WRMaskingExceeds
        {
            get => m_wrMaskingExceeds;
            set => SetProperty(value, ref m_wrMaskingExceeds);
        }

        public int SRTMinLevel
        {
            get => m_srtMinLevel;
            set => SetProperty(value, ref m_srtMinLevel);
        }

        public int WRMinLevel
        {
            get => m_wrMinLevel;
            set => SetProperty(value, ref m_wrMinLevel);
        }

        public int SRTMaxLevel
        {
            get => m_srtMaxLevel;
            set => SetProperty(value, ref m_srtMaxLevel);
        }

        public int WRMaxLevel
        {
            get => m_wrMaxLevel;
            set => SetProperty(value, ref m_wrMaxLevel);
        }

        /// <summary>Largest share of skipped (did not test) tone points, in percent.</summary>
        public int ETDNTPureTone
        {
            get => m_etdntPureTone;
            set => SetProperty(value, ref m_etdntPureTone);
        }

        /// <summary>Largest share of skipped speech points, in percent.</summary>
        public int ETDNTSpeech
        {
            get => m_etdntSpeech;
            set => SetProperty(value, ref m_etdntSpeech);
        }
    }
}
