/*
 * Declares an attribute that can be applied once per module, not inherited, whose constructor
 * stores its integer argument in the read-only Version field.
 */
#nullable enable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int b){
            Version = b;
        }
    }
}
