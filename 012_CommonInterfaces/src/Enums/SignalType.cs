using Newtonsoft.Json;

using Common.Interfaces.JsonConverters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The converter maps the stored name BbnByrneO to BbnByrne so older data still loads.
    /// </summary>
    [JsonConverter(typeof(JsonEnumCompatibilityConverter<SignalType>),
       new object[] { new object[] { "BbnByrneO", SignalType.BbnByrne } })] // Atualiza para o novo nome para que os dados antigos sejam carregados corretamente.
    public enum SignalType
    {
        // Later members are numbered implicitly; keep the order to preserve stored numeric values.
        None = 0,

        Silent,
        Microphone,
        Tone,
        Warble,
        PedN,
        NarrowBand,
        NarrowbandMasking,
        WhiteNoise,
        SpeechNoise,
        Speech,
        PinkNoise,
        BbnWhite,
        BbnPink,
        BbnAnsi,
        BbnByrne,
        PrnWhite,
        PrnPink,
        PrnAnsi,
        PrnByrne,
        Chirp,
        Ists,
        Icra,
        IstsMpo,
        Wave,
        Cd,
        Aux,
        External,
        Tinnitus,
        Loopback,
        ToneGenerator1,
        ToneGenerator2,

        CustomNoise1, CustomNoise2, CustomNoise3, CustomNoise4, CustomNoise5,
        CustomNoise6, CustomNoise7, CustomNoise8, CustomNoise9, CustomNoise10,
        CustomNoiseLast=CustomNoise10,

        CustomSpeech1, CustomSpeech, CustomSpeech3, CustomSpeech4, CustomSpeech5,
        CustomSpeech6, CustomSpeech7, CustomSpeech8, CustomSpeech9, CustomSpeech10,
        CustomSpeechLast = CustomSpeech10,

        Signal, WinKsprak, ModulatedTone,
        REM_Speech, REM_Speech_ICRA_Noise, REM_Speech_Shaped_Noise_55, REM_Speech_Shaped_Noise_65,
        REM_Speech_Shaped_Noise_75, REUR_Speech, Speech_Shaped_Noise_65, Speech_In_Quiet, Only_Noise,
        Speech_And_ISTS_Noise, SpeechNR4, NR4Left, NR4Right, WordsSSpeakwRN, WordsSpeechweightedWhitenoise,
        Passage, PassageLeft, PassageRight, Harking, HarkingRight, ModSpectrum,

        BroadbandNoise, StaticBbn, Aba, ContinuousAba, Pop, ToneSweep,

        /// <summary>Binaural pitch in noise that the hearing loss simulator offers.</summary>
        HugginsPitch,

        // Input-based masking noises and speech signals of the audiometer.
        H2017Noise, DynamicLpNoise, SolaSongWithTranscript, XXX50speech, XXX75speech,
        // The audible contrast threshold (ACT) stimulus: a carrier with its correlated sideband.
        CarrierAndSidebandCorrelated,
        // REM signals: dynamic (speech-like modulated) and pulsed noise of the unaided tests, the
        // noise warble of the RECD, and the microphone calibration tone with and without correction.
        Dynamic,
        Pulse,
        NoiseWarble,
        Test,
        NoCorrection,
        SSM300,
        SSM500,
        SSM650,
        SSM800,
        Hoth,
        Babble,
        CocktailParty,
    }
}
