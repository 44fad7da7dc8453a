/*
 * Mutable holder for the IRecdParams values: a calculated flag plus coupler and earpiece types.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    public class RecdParams : IRecdParams
    {
        public bool IsCalculated { get; set; }
        public CouplerType CouplerType { get; set; }
        public EarpieceType EarpieceType { get; set; }
    }
}
