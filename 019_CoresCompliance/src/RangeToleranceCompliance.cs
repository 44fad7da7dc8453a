/*
 * Declares the rule class that AudComplianceControl.Check creates afresh on every check.
 */
namespace Cores.Compliance
{
    internal class RangeToleranceCompliance
    {
        public RangeToleranceCompliance()
        {
        }
    }
}
