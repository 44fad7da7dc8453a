/*
 * Declares a module-level attribute, allowed once per module and not inherited, holding an integer
 * Version.
 */
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(
            AttributeTargets.Module,
            AllowMultiple = false, Inherited = false
    )]
    sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
            => this.Version = version;
    }
}
