using System.ComponentModel;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// The fitting prescription defines the calculation algorithm for the fitting targets.
    /// </summary>
    public enum FittingPrescriptionType
    {
        /// <summary>
        /// An invalid null-type value (there must always be an undefined, above zero = 0 value;
        /// there might is something 'undefined' about it and one must 'know that uncertainty'
        /// because in all other cases it will be some dedicated constant value...)
        /// </summary>
        None,

        /// <summary>
        /// Description strings are display names; renaming a member does not change what users see,
        /// and the reverse holds too.
        /// </summary>
        [Description("MSS")]
        MSS,

        [Description("NAL-NL3")]
        NalNl3,

        [Description("NAL-NL2")]
        NalNl2,

        [Description("NAL-NL1")]
        NalNl1,

        [Description("DSL5.0")]
        Dsl,

        [Description("NAL-RP")]
        NalRp,

        [Description("NAL-R")]
        NalR,

        [Description("Berger")]
        Berger,

        [Description("Pogo 1")]
        Pogo1,

        [Description("Pogo 2")]
        Pogo2,

        [Description("1/2 Gain")]
        HalfGain,

        [Description("1/3 Gain")]
        ThirdGain,

        /// <summary>
        /// Both custom members carry the same EnumName, so they appear under one name and cannot be
        /// told apart by that name alone.
        /// </summary>
        [EnumName("Custom")]
        CustomStatic,

        [EnumName("Custom")]
        CustomDynamic,

        NalNl1Static,
        NalNl2Static,
        NalNl3Static,
        DslAdultStatic,
        DslChildStatic,
        MdAdultStatic,
        MdChildStatic,
        QuietSmartCoerR,
        NoiseSmartCoerR,
        Cam2,
        CamEq,
        TwoCc,
        TwoCcEq,
        Noah3,

        /// <summary>
        /// The measured audiogram itself, taken to SPL, in place of a prescription.
        /// </summary>
        Real,
    }
}
