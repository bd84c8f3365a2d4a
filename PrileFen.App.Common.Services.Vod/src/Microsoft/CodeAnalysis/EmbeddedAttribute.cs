/*
 * Empty marker attribute; the C# compiler treats types that carry an attribute of this name as
 * embedded and hides them from other assemblies.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
