/*
 * Declares internal versions of the attributes C# uses to record nullable reference annotations,
 * so nullable-annotated code can build where the target framework does not supply them; being
 * internal, they stay private to this assembly.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false, Inherited = false)]
    internal  sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one flag for each type in the annotated signature, or a single flag that covers
        /// all of them.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
            => NullableFlags = new[] { b };

        public NullableAttribute(byte[] b)
            => NullableFlags = b;
    }

    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate,
        AllowMultiple = false, Inherited = false)]
    internal  sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Sets the default nullability for the annotated scope.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte b) => Flag = b;
    }
}
