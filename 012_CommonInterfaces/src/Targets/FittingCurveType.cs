namespace Common.Interfaces.Targets
{
    /// <summary>
    /// The type of gain curve.
    /// </summary>
    public enum FittingCurveType
    {
        /// <summary>
        /// This combination of prescription and curve is not meaningful.
        /// </summary>
        None,

        /// <summary>
        /// Response to REIG (at the eardrum) as measured using the test file frequencies.
        /// This gain curve (required for real ear testing) is provided for information purposes
        /// </summary>
        REIG,

        /// <summary>
        /// Responses to REIG and REAG measured at the ear drum
        /// </summary>
        REAG,

        /// <summary>
        /// Response to the REAReqSPL calculated for 65dBA (if visible)
        /// </summary>
        REAREqSpl,

        /// <summary>
        /// Response to REAR (if measured)
        /// </summary>
        REARSpl,

        /// <summary>
        /// Curve showing the peak of the real ear measurements.
        /// </summary>
        PeakSpl,

        /// <summary>
        /// Curve showing the long term average spectrum (speech at 55 dB HL + headroom) see SimFIt IHC testing
        /// </summary>
        LtasSpl,

        /// <summary>
        /// Curve showing the predicted real ear gain values (if the True REIG functionality is available) and (Recd == "Enhanced_Predicted" or "Unenhanced_Predicted")
        /// </summary>
        PredictedRecd,

        /// <summary>
        /// Curve showing the predicted real ear undisturbed gain values (if the Smart RECD functionality is available) and (Recd == "Enhanced_Predicted" or "Unenhanced_Predicted")
        /// </summary>
        PredictedReug,

        /// <summary>
        /// Acoustic In Situ target.
        /// </summary>
        AcInSpl,

        /// <summary>
        /// Uncomfortable loudness level In Situ target.
        /// </summary>
        UclInSpl,

        /// <summary>
        /// Defines the coupler target curve levels in dB SPL
        /// </summary>
        CouplerSpl,

        /// <summary>
        /// Defines the coupler target curve values in dB gain: coupler target (dB SPL) – LTASS
        /// </summary>
        CouplerGain,

        /// <summary>
        /// Defines the coupler target curve level in dB SPL at 90 dB input level (maximum power output)
        /// </summary>
        MPO,

        /// <summary>
        /// Curve showing the Real Ear Difference Data 
        /// </summary>
        Redd,
        CouplerBridleTerm,
        MinimalHearingLoss,
        ComfortInNoice,
        Wideband,
        LimitOuput,

        /// <summary>
        /// Test signals of a coupler verification, each with its DSL verification format.
        /// </summary>
        Npsp65Above,
        Npsp55,
        Npsp45,
        Speechmap50,
        Speechmap55,
        Speechmap60,
        Composite,
        WhistleManual,
        WhistleAutomatic,

        /// <summary>
        /// Speech-o-gram curve with its range (minimum and maximum), as the prescription gives it.
        /// </summary>
        SpeechOgramMinMax,

        /// <summary>
        /// Targets of the DSL m[i/o] engine: NAL-NL1/NL2 and DSL v4/v5 targets computed by it, its
        /// output-limiting (high MPO metric) and POGO MPO at 90 dB input.
        /// </summary>
        NALNL1,
        NALNL2,
        DSLv4,
        DSLv4OUT,
        DSLv5,
        DSLv5OUT,
        DSLHighMpoMetric,
        Pogo90MPO,

        /// <summary>
        /// Further curves a custom (delegate-supplied) calculator can serve.
        /// </summary>
        RECT,
        REST,
        RESD,
        REIX,
        REIR,
        REFF,

        /// <summary>
        /// Estimates of the NAL-NL3 and DSL targets that an external (IMC) calculator derives from
        /// its REAR target.
        /// </summary>
        NL3wEstimate,
        DSL3wEstimate,

        /// <summary>
        /// The client's audiogram of either ear, as the calculator takes it from the data set.
        /// </summary>
        AudiogramLeft,
        AudiogramRight,

        /// <summary>
        /// Peak output target of an experienced hearing aid user.
        /// </summary>
        Experiencedpeak,
    }
}
