#pragma warning disable 0436

using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Delegate |
                    AttributeTargets.Interface |
                    AttributeTargets.Method |
                    AttributeTargets.Struct,
                    AllowMultiple = false,
                    Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// This flag applies to any member inside that carries no NullableAttribute of its own.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte a) => Flag = a;
    }
}
