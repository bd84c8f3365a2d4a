// Stand-in for the binding runtime (Android.Runtime and Java.Interop): the attributes and JNI entry
// points the bindings are written against. There is no Java VM: calls that would cross into Java
// throw NotSupportedException.
using Java.Interop;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            this.Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            this.Name = name;
            this.Signature = signature;
            this.Connector = connector;
        }

        public string Name { get; }

        public string Signature { get; }

        public string Connector { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>Marks a parameter whose Java int the binding turned into an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class JNIEnv
    {
        public static IntPtr NewString(string value) => IntPtr.Zero;

        public static string GetString(IntPtr value, JniHandleOwnership transfer) => null;

        public static void DeleteLocalRef(IntPtr value)
        {
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;
    }

    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate value) => value;
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => instance as T;
    }
}

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public string SuperArgumentsString { get; set; }
    }

    public readonly struct JniObjectReference
    {
        public IntPtr Handle { get; }
    }

    public readonly struct JniArgumentValue
    {
        public JniArgumentValue(IntPtr value)
        {
            this.Value = value;
        }

        public IntPtr Value { get; }
    }

    public class JniType
    {
        public JniObjectReference PeerReference => default;
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            this.JniPeerTypeName = jniPeerTypeName;
            this.ManagedPeerType = managedPeerType;
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType { get; } = new JniType();

        public JniInstanceMethods InstanceMethods { get; } = new JniInstanceMethods();

        public sealed class JniInstanceMethods
        {
            private static NotSupportedException NoJava(string method) => new NotSupportedException("No Java VM stands behind " + method);

            public unsafe JniObjectReference StartCreateInstance(string signature, Type declaringType, JniArgumentValue* parameters) => default;

            public unsafe void FinishCreateInstance(string signature, IJavaPeerable self, JniArgumentValue* parameters)
            {
            }

            public unsafe void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw NoJava(encodedMember);

            public unsafe bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw NoJava(encodedMember);

            public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw NoJava(encodedMember);
        }
    }
}
