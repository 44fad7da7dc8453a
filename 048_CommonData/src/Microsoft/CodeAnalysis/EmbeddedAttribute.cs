/*
 * Empty internal sealed marker attribute with no members or data.
 */
using System;

namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : Attribute
{
}
