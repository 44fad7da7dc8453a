using Newtonsoft.Json;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Values are in declaration order with Undefined at 0; HitStandard copies ANSI and IEC by
    /// value, so reordering here changes those.
    /// </summary>
    [JsonConverter(typeof(JsonAudStandardConverter))]
    public enum AudStandard
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined,

        /// <summary> 
        /// Audiometric Standards.  ANSI S3.22-2014 and ANSI/ASA S3.46-2013 (R2018).
        /// </summary>
        ANSI,

        /// <summary>
        /// IEC audiometric standard.
        /// </summary>
        IEC
    }
}
