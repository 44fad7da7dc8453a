/*
 * Module-level attribute, allowed once per module and not inherited, that keeps a version number
 * in a readonly field.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public readonly int Version;

    public RefSafetyRulesAttribute(int version)
    {
        this.Version = version;
    }
}
