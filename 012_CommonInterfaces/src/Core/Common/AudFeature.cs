/*
 * Names features of the Aud side; three of them, HighFrequency, AutoAudiometry and BoneConduction,
 * carry a short Description text.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    public enum AudFeature
    {
        [Description("HiFi")]
        HighFrequency,
        [Description("AutoAud")]
        AutoAudiometry,
        Screener,
        Masking,
        Speech,
        Kiosk,
        [Description("BC")]
        BoneConduction,
        SoftCalibration
    }
}
