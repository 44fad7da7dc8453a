/*
 * Empty internal marker attribute; it holds no data and defines no behavior.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
