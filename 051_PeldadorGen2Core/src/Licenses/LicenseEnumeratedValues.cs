/*
 * Enumerations for licensing: a license category, a license type, and several sets of license ids.
 * Each enum uses default numbering from zero, with None first, so reordering or inserting members
 * changes the numbers of later members. Every license id member carries a Description attribute
 * holding its display text, which can differ from the member name.
 */
using System.ComponentModel;

namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// Category values run from None 0 to Demo 7 in declaration order, with Imp at 3.
    /// </summary>
    public enum LicenseCategory
    {
        None,
        Aud,
        Ep,
        Imp,
        Syn,
        Vid,
        Cust,
        Demo
    }
    
    /// <summary>
    /// Values run None 0, Perpetual 1, ExpiringWithActivationDate 2, ExpiringWithGracePeriod 3 and
    /// WithCounter 4.
    /// </summary>
    public enum LicenseType
    {
        None,
        Perpetual,
        ExpiringWithActivationDate,
        ExpiringWithGracePeriod,
        WithCounter
    }

    /// <summary>
    /// Numbered by position, so eABR is 12 (None 0, ABR 1, up to Research 11). SecondChannel
    /// displays as "Second channel".
    /// </summary>
    public enum EpLicenseId
    {
        [Description("None")]
        None,

        [Description("ABR")]
        ABR,

        [Description("MLR")]
        MLR,

        [Description("LLR")]
        LLR,

        [Description("EcochG")]
        EcochG,

        [Description("ACA")]
        ACA,

        [Description("CATE")]
        CATE,

        [Description("VEMP")]
        VEMP,

        [Description("MMN")]
        MMN,

        [Description("P300")]
        P300,

        [Description("Second channel")]
        SecondChannel,

        [Description("Research")]
        Research,

        [Description("eABR")]
        eABR
    }

    /// <summary>
    /// The trailing comma after HF is allowed by C# and adds no member, so HF is 2.
    /// </summary>
    public enum AudLicenseId
    {
        [Description("None")]
        None,

        [Description("QuickSIN")]
        QuickSIN,

        [Description("HF")]
        HF,
    }

    /// <summary>
    /// VideoPlus is 1, Video 2 and VideoHD 3, whose description adds a space: "Video HD".
    /// </summary>
    public enum VidLicenseId
    {
        [Description("None")]
        None,

        [Description("VideoPlus")]
        VideoPlus,

        [Description("Video")]
        Video,

        [Description("Video HD")]
        VideoHD
    }

    /// <summary>
    /// Descriptions repeat the underscored names verbatim. For example, VNG_Caloric is 3 with the
    /// description "VNG_Caloric", and VHIT_Plus is 10.
    /// </summary>
    public enum SynLicenseId
    {
        [Description("None")]
        None,

        [Description("Videoscope")]
        Videoscope,

        [Description("VNG_Nystagmus")]
        VNG_Nystagmus,

        [Description("VNG_Caloric")]
        VNG_Caloric,

        [Description("VNG_Oculomotor")]
        VNG_Oculomotor,

        [Description("VNG_DVNS_Kinetic")]
        VNG_DVNS_Kinetic,

        [Description("VNG_DVNS_Wireless")]
        VNG_DVNS_Wireless,

        [Description("SVV")]
        SVV,

        [Description("DVNS_Nyst_Kin")]
        DVNS_Nyst_Kin,

        [Description("VHIT_Basic")]
        VHIT_Basic,

        [Description("VHIT_Plus")]
        VHIT_Plus
    }

    public enum CustLicenseId
    {
        [Description("None")]
        None,

        [Description("THD")]
        THD,

        [Description("Dalbeno")]
        Dalbeno
    }

    /// <summary>
    /// Demo is 1, and its description is the upper-case "DEMO".
    /// </summary>
    public enum DemoLicenseId
    {
        [Description("None")]
        None,

        [Description("DEMO")]
        Demo
    }

}
