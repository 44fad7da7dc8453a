namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Commands are numbered implicitly from None; inserting a member shifts every later
    /// value, which breaks anything storing them as numbers.
    /// </summary>
    public enum Commands
    {
        None = 0,
        Noop,

        PresentSignal,
        PresentPermanentSignal,
        StopSignal,
        HardStopSignal,
        SoftStopSignal,
        ToggleIsMasking,
        PresentMasking,
        StopMasking,

        /// <summary>
        /// Indexed groups such as Nr0 to Nr9 are contiguous, so an index can be added to the
        /// first member.
        /// </summary>
        Nr0, Nr1, Nr2, Nr3, Nr4, Nr5,
        Nr6, Nr7, Nr8, Nr9,
        ToggleSession0, ToggleSession1, ToggleSession2, ToggleSession3, ToggleSession4,
        UseSinglePlot,
        UseDualPlot,
        ToggleSingleDualPlot,

        FrequencyUp,
        FrequencyDown,
        LevelDown,
        LevelUp,
        MaskingLevelDown,
        MaskingLevelUp,
        TestLevelUp,
        TestLevelDown,
        ToggleLockLevels,
        Back,
        ModuleBack,
        Delete,
        DeletePoint,
        DeleteCurve,
        ToggleShowPhonemes,
        ToggleShowBananaCurve,
        MenuLeft,
        MenuRight,
        ToggleEarside,
        ToggleShowHearingLossLevel,
        InputChannelLeft,
        InputChannelRight,

        ToneSignal,
        WarbleSignal,
        NbnSignal,
        MicSignal,
        WaveSignal,
        CdSignal,

        /// <summary>
        /// Output0 to Output5 are consecutive and can be addressed by offset from Output0.
        /// </summary>
        Output0, Output1, Output2, Output3, Output4, Output5,

        // Signal response
        StoreHeard,
        StoreNotHeard,
        StoreCouldNotTest,
        StoreDidNotTest,
        StoreBetterThan,
        TogglePulse,
        ToggleSilentKeys,

        PatientResponsePressed,
        PatientResponseReleased,

        Clear,

        Help,
        ShowMonitor,
        ShowTalkForward,
        ShowDataEditor,
        ShowJournal,

        // Sin
        ToggleQuickSinWord0, ToggleQuickSinWord1, ToggleQuickSinWord2,
        ToggleQuickSinWord3, ToggleQuickSinWord4,
        Next,

        Score0,
        Score1,
        Score2,
        Score3,
        Score4,
        Score5,
        Score033,
        Score066,
        Score050,

        // Wrs
        PlayCurrent,
        PlayNext,

        // Mic-test
        Start,
        StartMsc,
        Stop,
        ToggleStartStop,
        ToggleShowReferenceCurve,
        ToggleEqSpl,
        OnTopMode,

        CalibrateTube,

        // Otoscopy
        ProbeGuide,
        CaptureImage,
        PauseCamera,
        CaptureImageLeft,
        CaptureImageRight,
        DeleteImage,
        CaptureVideo,

        // Export
        Print,
        PrintDirect,
        PrintPreview,
        OpenFile,
        SaveFile,
        SaveFileAs,
        ClipboardCopy,
        ClipboardCut,
        ClipboardPaste,

        PrimaryScreen,

        /// <summary>
        /// Allows navigation to either the Left Screen or a second monitor next to the Primary
        /// </summary>
        LeftScreen,

        /// <summary>
        /// Allows navigation to either the Right Screen or a third monitor next to the Primary
        /// </summary>
        RightScreen,

        /// <summary>
        /// Allows navigation to the center screen
        /// </summary>
        CenterScreen,
        AllScreens,
        StopScreen,
        PatientView,
        Conformance,

        ToggleAuxOutput,
        ToggleAuxNoise,
        ToggleAuxInput,

        Custom1,
        Custom2,
        Custom3,
        Custom4,
        Custom5,
        Oem1,
        Oem2,
        Oem3,
        Oem4,
        Oem5,

        Escape,
        SetupBackButton,

        ContrastUp,
        ContrastDown,
        SpeechPileup,
        SingleScreen,

        TestPause,
        TestCancel,
        TestProceedNo,
        TestProceedYes,
        TestProceedNoData,
        TransducerOn,
        TransducerOff,
        TransducerOnDelayed,
        TransducerOffDelayed,

        AblbFrequencyUp,
        AblbFrequencyDown,
        AblbStart,
        AblbStop,
        AblbStopSamePass,
        AblbDone,
        AblbFavorLeftStore,
        AblbFavorRightStore,
        // REM
        ShowProbeMonitor,
        OpenSamplingModule,

        // VRA
        StorePointNoResponse,
        StorePointUncertain,
        ToggleActualSignal,
        PresentUnmaskedSignal,
        CancelDelayedSignal,
        DeleteCurrentCurve,
        RewardVideo,
        StopNotBinValPlayRewardContinues,
        TestToggle,
        VRAPlayVideo,
        VRAStopTest,
        VROA_ModifyLastLog_Passed,
        VROA_ModifyLastLog_Failed,
        VROA_ModifyLastLog_Pruned,
        VROA_ModifyLastLog_Inconclusive,
        VROA_NST_Visibility
    }
}
