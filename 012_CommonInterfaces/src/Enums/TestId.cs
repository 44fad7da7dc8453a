namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The performable test
    /// </summary>
    public enum TestId
    {
        None = 0,

        //// AUD

        /// <summary>
        /// Tone audiometry test
        /// </summary>
        Audiometry = 1,

        /// <summary>
        /// The Word Recognition test
        /// </summary>
        WordRecognition = 2,

        /// <summary>
        /// The Speech in Noise test
        /// </summary>
        SpeechRecognition = 3,

        /// <summary>
        /// The QuickSin test
        /// </summary>
        QuickSin = 4,

        /// <summary>
        /// The Tone Decay test
        /// </summary>
        ToneDecay = 5,

        /// <summary>
        /// The Stenger Test
        /// </summary>
        Stenger = 6,

        /// <summary>
        /// The Sisi test
        /// </summary>
        Sisi = 7,

        /// <summary>
        /// The Ablb test
        /// </summary>
        Ablb = 8,

        /// <summary>
        /// The Acoustic Comfort Threshold test
        /// </summary>
        Act = 9,

        /// <summary>
        /// Reserved values keep later tests at fixed numbers.
        /// </summary>
        AudReserve1 = 10,
        AudReserve2 = 11,
        AudReserve3 = 12,
        AudReserve4 = 13,
        AudReserve5 = 14,
        AudReserveLast = 15,


        //// LSM (REM)

        /// <summary>
        /// The Target test
        /// </summary>
        Target = 16,

        /// <summary>
        /// Real Ear Unaided Response test
        /// </summary>
        REUR = 17,

        /// <summary>
        /// Real Ear Unaided Gain test
        /// </summary>
        REUG = 18,

        /// <summary>
        /// Real Ear Insertion Gain test
        /// </summary>
        REIG = 19,

        /// <summary>
        /// Real Ear Aided Response test
        /// </summary>
        REAR = 20,

        /// <summary>
        /// Real Ear Aided Gain test
        /// </summary>
        REAG = 21,

        /// <summary>
        /// Real Ear Occluded Response test
        /// </summary>
        REOR = 22,

        /// <summary>
        /// Real Ear Occluded Gain test
        /// </summary>
        REOG = 23,

        /// <summary>
        /// Real Ear Occlusion Effect test
        /// </summary>
        REOE = 24,

        /// <summary>
        /// RECD test
        /// </summary>
        RECD = 25,

        /// <summary>
        /// Real Ear Aided Speech Mapping
        /// </summary>
        LiveSpeechMap = 26,


        //// LSM (HL)

        /// <summary>
        /// HL Real Ear Aided Speech Mapping
        /// </summary>
        HlLiveSpeechMap = 27,

        /// <summary>
        /// Percentiles test
        /// </summary>
        Percentiles = 28,

        /// <summary>
        /// Maximum Power Output test
        /// </summary>
        MPO = 29,

        /// <summary>
        /// Reserved values keep later tests at fixed numbers; the measurements that an IMC2 fitting
        /// program asks for (Common.Imc) took the first six.
        /// </summary>
        EarPlug = 30,
        HearingAid = 31,
        EarMold = 32,
        OpenFit = 33,
        OpenFitUnaided = 34,
        OmniShield = 35,
        RemReserveLast = 36,


        //// IMP

        /// <summary>
        /// Tymp Test
        /// </summary>
        Tymp = 37,

        /// <summary>
        /// Reflex Test
        /// </summary>
        Reflex = 38,


        /// <summary>
        /// Implicit numbering makes these 39, 40 and 41, leaving VideoOtoscopy at 42.
        /// </summary>
        TympReserve1=39,
        TympReserve2,
        TympReserveLast,


        // Video
        VideoOtoscopy = 42,
        

        //// HLS

        /// <summary>
        /// Hear Loop System
        /// </summary>
        Hls = 43,

        /// <summary>
        /// Mha
        /// </summary>
        Mha = 44,

        //// HIT
        /// <summary>
        /// Hit Test
        /// </summary>
        Hit = 45,

        /// <summary>
        /// HitTestId copies these values, so changing them changes that enum too.
        /// </summary>
        Ospl90 = 46,
        FullOnGain = 47,
        ReferenceTestGain = 48,
        FrequencyResponse = 49,
        EquivalentInputNoise = 50,
        HarmonicDistortion = 51,
        BatteryCurrent = 52,
        InputOutput = 53,
        AttackRelease = 54,
        InductionCoil = 55,
        HearingAidInfo = 56,

        HitFitting = 57,
        HitMPO = 58,

        /// <summary>
        /// Reserved values keep later tests at fixed numbers.
        /// </summary>
        HitReserve1 = 59,
        HitReserve2 = 60,
        HitReserve3 = 61,
        HitReserveLast = 62,

        // Fitting
        Tinnitus = 63,

        /// <summary>
        /// Reserved value before the vestibular block.
        /// </summary>
        Reserve1 = 64,


        //// Vestibular

        /// <summary>
        /// Video Rhythmic Ocular Analysis (ROA)
        /// </summary>
        VROA = 65,

        /// <summary>
        /// Traditional Video Rhythmic Ocular Analysis
        /// </summary>
        TraditionalVRA = 66,

        /// <summary>
        /// Traditional Screening Video Rhythmic Ocular Analysis
        /// </summary>
        ScreeningVRA = 67,

        /// <summary>
        /// Video Nystagmography - Optical or horizontal gaze position
        /// </summary>
        VngGaze = 68,

        /// <summary>
        /// Video Nystagmography - Horizontal caloric test
        /// </summary>
        VngCaloric = 69,

        /// <summary>
        /// Video Nystagmography - Spontaneous eye movement
        /// </summary>
        VngSpontaneous = 70,

        /// <summary>
        /// Video Nystagmography - Smooth pursuit test
        /// </summary>
        VngSmoothPursuit = 71,

        /// <summary>
        /// Video Nystagmography - Optokinetic test
        /// </summary>
        VngOptokinetic = 72,

        /// <summary>
        /// Video Nystagmography - Saccade test
        /// </summary>
        VngSaccade = 73,

        /// <summary>
        /// Mic test, to produce two clicks for each speaker
        /// </summary>
        Sampling = 74,

        AcousticRiseTime = 75,

        HintAidReceiver = 76,
        HintReceiver = 77,
        PureToneAudiometryBt = 78,
        /// <summary>A calibration dialog of a module (its setup has no tabs).</summary>
        Calibration = 79,

        //// HIT tests of the print elements
        ReferenceEarBefore = 80,
        ReferenceEarAfter = 81,
        HITProbe = 82,
        HearingInNoise = 83,
        HitProbeMic = 84,
        HitPeakOutput = 85
    }
}
