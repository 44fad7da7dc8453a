// Stand-in for the enums of the licensed DSL m[i/o] fitting engine that Common.Fitting.DslWrapper
// maps the program's settings to: only the members the wrapper names.
namespace DSL
{
    public enum Verification_Format
    {
        ANSI_2004_Simulated,
        ANSI_2004_Average,
        ANSI_1996_Speechmap,
        ANSI_Composite,
        ANSI_Average,
    }

    public enum Verification_Signal
    {
        Diffuse_62_dba_SPL,
        Normal_65_dba_SPL,
        HL_65_dba_HL,
    }

    public enum Client_Type
    {
        A_300_550,
        C_lt_18,
    }

    public enum Hearing_Aid_Style
    {
        BTE,
        CIC,
        ITC,
        ITC_deep,
        RITE,
        Pocket,
    }

    public enum Program_Type
    {
        Environment_1,
        Environment_2,
    }

    public enum Binaural_Type
    {
        Monaural,
        Binaural,
    }

    public static class Venting_Correction
    {
        public enum STD_Venting_Size
        {
            None,
            Pinhole,
            Regular,
            Large,
            Custom,
            Closed,
        }
    }

    public enum Circuit_Type
    {
        Analog,
        Digital,
    }

    /// <summary>Transducer the thresholds were measured with.</summary>
    public enum Transducer_Type
    {
        HA1,
        ER3A,
        AD629,
        Sennheiser_HDA200,
        Habitus,
        Supra,
    }

    /// <summary>Kind of threshold curve.</summary>
    public enum Threshold_Type
    {
        AC,
        BC,
        UCL,
    }

    public enum Acoustic_Transform_Type
    {
        Measured_Transform,
        Predicted_Transform,
    }

    /// <summary>Which acoustic transform, and by which procedure it is predicted.</summary>
    public enum Acoustic_Transform_Procedures
    {
        Manual_RECD,
        NAL_NL1_RECD,
        NAL_NL1_RECD_60dB_SPL,
        NAL_NL2_RECD,
        Manual_REUG,
    }
}
