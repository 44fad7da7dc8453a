/*
 * The Description labels show degrees, but the stored values are 0 and 1.
 */
using System.ComponentModel;

namespace Common.Interfaces.Targets
{
    public enum NalReferenceOrientation
    {
        [Description("0°")]
        Degree0 = 0,
        [Description("45°")]
        Degree45 = 1
    }
}
