/*
 * Static holder of MissingTest, which ComplianceControl.Check calls on each check.
 */
namespace Cores.Compliance
{
    internal static class MissingValueCompliance
    {
        #region Methods

        internal static void MissingTest()
        {
        }
        #endregion
    }
}
