using System.Collections.Generic;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// The calculator to create a custom target curve.
    /// </summary>
    public interface ICustomTargetCalculator : ITargetCalculator
    {
        /// <summary>
        /// The method to do the calculation.
        /// </summary>
        CalculateDelegate Calculate { get; set; }

        /// <summary>
        /// Defines the delegate to calculate a custom target curve
        /// </summary>
        /// <param name="calculator">"The calculator to get informations from."</param>
        /// <param name="earside">Ear side to which the new warning is relevant to.</param>
        /// <param name="curveType">The <see cref="FittingCurveType"/> to calulate the target for.</param>
        /// <param name="level">The input level in dB to calculate the value for.</param>
        /// <returns>The target curve in dB HL</returns>
        public delegate IList<FittingPoint> CalculateDelegate(ICustomTargetCalculator calculator, Enums.Earside earside,
            FittingCurveType curveType, int level);
    }
}
