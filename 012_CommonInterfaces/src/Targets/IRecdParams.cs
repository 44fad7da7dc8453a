using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// Defines a method of defining the calculated RECD gain with ReUG measured in an HA2 whilst
    /// accouting for the coupler, earpiece and impedance
    /// </summary>
    public interface IRecdParams
    {
        /// <summary>
        /// IsCalculated picks between measured and calculated RECD values when SetRecd gets these
        /// parameters.
        /// </summary>
        bool IsCalculated { get; }
        CouplerType CouplerType { get; }
        EarpieceType EarpieceType { get; }
    }
}
