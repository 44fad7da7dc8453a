using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// This defines the default fitting rules.
    /// </summary>
    public static class DefaultFittingPrescription
    {
        /// <summary>
        /// The default fitting prescription.
        /// </summary>
        public const FittingPrescriptionType Type = FittingPrescriptionType.NalNl3;
    }
}
