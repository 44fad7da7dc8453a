/*
 * Declares an internal class with only a parameterless constructor.
 */
namespace Cores.Compliance
{
    internal class ConditionalCalculationCompliance
    {
        public ConditionalCalculationCompliance()
        {
        }
    }
}
