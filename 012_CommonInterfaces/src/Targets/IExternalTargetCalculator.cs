using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// Defines a contract for a .Net-type implementation of an external calculator
    /// </summary>
    public interface IExternalTargetCalculator
    {
        /// <summary>
        /// Name may differ from the prescription type, as it does on ITargetCalculator.
        /// </summary>
        string Name { get; }
        FittingPrescriptionType FittingType { get; }
        /// <summary>
        /// Only the listed tests and curve types are meant to be offered to this calculator.
        /// </summary>
        IList<TestId> SupportedTests { get; }
        IList<FittingCurveType> SupportedCurveTypes { get; }
        ITargetCalculator Calculator { get; }
    }
}
