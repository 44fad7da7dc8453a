#if !NET5_0
namespace System.Runtime.CompilerServices
{
    /// <summary>Settings that control the rules used for ref safety analysis.</summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int d)
        {
            this.Version = d;
        }
    }
}
#endif
