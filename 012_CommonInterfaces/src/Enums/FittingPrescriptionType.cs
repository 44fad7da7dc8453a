using System.ComponentModel;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Enum to define fitting prescription type.
    /// </summary>
    public enum FittingPrescriptionType
    {
        /// <summary>
        /// Order matters: IsStatic uses a value range from NalRp to CustomStatic, so new members
        /// must sit inside or outside that range on purpose. Undefined is 0, the default value, and
        /// matches no category.
        /// </summary>
        Undefined,

        /// <summary>
        /// Manufactural optimize static gain, OSPL.
        /// </summary>
        [Description(@"MSS")]
        MSS,

        /// <summary>
        /// NAL-NL2 dynamic gain.
        /// </summary>
        [Description(@"NAL-NL2")]
        NalNl2,

        /// <summary>
        /// NAL-NL1 dynamic gain.
        /// </summary>
        [Description(@"NAL-NL1")]
        NalNl1,

        /// <summary>
        /// DSL dynamic gain.
        /// </summary>
        [Description(@"DSL5.0")]
        Dsl,

        /// <summary>
        /// NAL-RP
        /// </summary>
        [Description(@"NAL-RP")]
        NalRp,

        /// <summary>
        /// NAL-R static gain.
        /// </summary>
        [Description(@"NAL-R")]
        NalR,

        /// <summary>
        /// Berger static gain.
        /// </summary>
        [Description(@"Berger")]
        Berger,

        /// <summary>
        /// Pogo 1 static gain and OSPL90.
        /// </summary>
        [Description(@"Pogo 1")]
        Pogo1,

        /// <summary>
        /// Pogo 2 static gain and OSPL90.
        /// </summary>
        [Description(@"Pogo 2")]
        Pogo2,

        /// <summary>
        /// Manufactural optimize gain, but with static gain reducing by 1/2 gradually toward high frequencies.
        /// </summary>
        [Description(@"1/2 Gain")]
        HalfGain,

        /// <summary>
        /// Manufactural optimize gain, but with static gain reducing by 1/3 gradually toward high frequencies.
        /// </summary>
        [Description(@"1/3 Gain")]
        ThirdGain,

        /// <summary>
        /// User customized static gain.
        /// </summary>
        [EnumName("Custom")]
        CustomStatic,

        /// <summary>
        /// User customized dynamic gain.
        /// </summary>
        [EnumName("Custom")]
        CustomDynamic
    }
}
