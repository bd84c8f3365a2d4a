#pragma warning disable 0436

using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Event |
                    AttributeTargets.Field |
                    AttributeTargets.GenericParameter |
                    AttributeTargets.Parameter |
                    AttributeTargets.Property |
                    AttributeTargets.ReturnValue,
                    AllowMultiple = false,
                    Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Byte values follow the nullable metadata convention: 0 oblivious, 1 not annotated, 2
        /// annotated.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single byte is stored as a one-element array, so both constructors fill the same
        /// field.
        /// </summary>
        public NullableAttribute(byte a) => NullableFlags = new byte[] { a };

        public NullableAttribute(byte[] a) => NullableFlags = a;
    }
}
