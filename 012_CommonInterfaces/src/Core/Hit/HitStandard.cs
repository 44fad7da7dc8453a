using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Shared members reuse the AudStandard values, so casting between the two enums keeps ANSI and
    /// IEC.
    /// </summary>
    [ParentEnum(typeof(AudStandard))]
    public enum HitStandard
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined,
        /// <summary> 
        /// Audiometric Standards.  ANSI S3.22-2014 and ANSI/ASA S3.46-2013 (R2018).
        /// </summary>
        ANSI = (int)AudStandard.ANSI,
        /// <summary>
        /// BIS follows IEC and takes the next value, which AudStandard does not define.
        /// </summary>
        IEC = (int)AudStandard.IEC,

        /// <summary>BIS as defined by IS-17246/ED 13/ REVISION OF IS 17246 : 2020 </summary>
        BIS
    }
}
