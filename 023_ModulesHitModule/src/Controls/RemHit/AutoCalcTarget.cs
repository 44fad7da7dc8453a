/*
 * Enumerates the AutoCalcTarget choices; Undefined comes first, so it is the enum's default value.
 */
namespace Modules.HitModule.Controls.RemHit
{
    public enum AutoCalcTarget
    {
        Undefined,
        All,
        Probe,
        Reference
    }
}
