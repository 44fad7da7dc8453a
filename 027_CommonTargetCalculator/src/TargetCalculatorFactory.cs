/*
 * Turns a fitting prescription choice into a target calculator. Each call of the single factory
 * method builds a new instance of the calculator class matched to the enum value, so callers never
 * share one. The None choice yields null rather than a calculator, and any other unmatched value
 * throws.
 */
namespace Common.TargetCalculator
{
    using Common.Interfaces.Enums;
    using Common.Interfaces.Targets;
    using System;

    public static class TargetCalculatorFactory
    {
        public static ITargetCalculator CreateTargetCalculator(
            FittingPrescriptionType fittingPrescriptionType)
        {
            switch (fittingPrescriptionType)
            {
                case FittingPrescriptionType.Berger:
                    return new BergerTargetCalculator();

                case FittingPrescriptionType.Dsl:
                    return new DslTargetCalculator();

                case FittingPrescriptionType.HalfGain:
                    return new HalfGainTargetCalculator();

                case FittingPrescriptionType.NalNl1:
                    return new NalNl1TargetCalculator();

                case FittingPrescriptionType.NalR:
                    return new NalRTargetCalculator();

                case FittingPrescriptionType.NalRp:
                    return new NalRpTargetCalculator();

                case FittingPrescriptionType.Pogo1:
                    return new Pogo1TargetCalculator();

                case FittingPrescriptionType.Pogo2:
                    return new Pogo2TargetCalculator();

                case FittingPrescriptionType.ThirdGain:
                    return new ThirdGainTargetCalculator();

                case FittingPrescriptionType.NalNl2:
                    return new NalNl2TargetCalculator();

                // Callers must check for null here, since None produces no calculator to call.
                case FittingPrescriptionType.None:
                    return null;

                // Reached by an integer cast to the enum that matches none of the listed members,
                // or by a member with no case above.
                default:
                    throw new ArgumentOutOfRangeException(
                        $"Invalid FittingPrescriptionType: {fittingPrescriptionType}");
            }
        }
    }
}
