using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Rem
{
    // Mic selection order must be respected in all Mic combo boxes
    [ParentEnum(typeof(RemHit.RemHitMics))]
    public enum RemMics
    { 
        /// <summary>
        /// RemMics is the public subset of RemHitMics. Each member is cast from the parent so the
        /// integer values stay identical. Converting between the two enums then keeps the meaning.
        /// Coupler and Reference have no counterpart here.
        /// </summary>
        Undefined = (int)(RemHit.RemHitMics.Undefined),  // Value must match parent
        LeftProbe = (int)(RemHit.RemHitMics.LeftProbe),  // Value must match parent
        LeftRef = (int)(RemHit.RemHitMics.LeftRef),      // Value must match parent
        RightProbe = (int)(RemHit.RemHitMics.RightProbe),// Value must match parent
        RightRef = (int)(RemHit.RemHitMics.RightRef),    // Value must match parent
        /// <summary>
        /// Resolves to LeftProbe | LeftRef, 0x05 | 0x09 = 0x0D.
        /// </summary>
        LeftBoth = (int)(RemHit.RemHitMics.LeftBoth),    // Value must match parent
        /// <summary>
        /// Resolves to RightProbe | RightRef, 0x06 | 0x0A = 0x0E.
        /// </summary>
        RightBoth = (int)(RemHit.RemHitMics.RightBoth),  // Value must match parent
        /// <summary>
        /// Resolves to every probe, reference and coupler bit: 0x05 | 0x09 | 0x06 | 0x0A | 0x14 =
        /// 0x1F.
        /// </summary>
        All = (int)(RemHit.RemHitMics.All),              // Value must match parent
    }
}
