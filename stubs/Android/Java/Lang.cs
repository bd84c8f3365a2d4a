// Stand-in for the Java base types of the Android bindings (Java.Lang): managed objects with the
// members the app calls, no Java VM behind them.
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public interface ICharSequence : IJavaObject
    {
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public class Object : IJavaObject, IJavaPeerable, IDisposable
    {
        private static long nextHandle = 1;

        public Object()
        {
            this.Handle = new IntPtr(Interlocked.Increment(ref nextHandle));
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            this.Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref nextHandle)) : handle;
        }

        public IntPtr Handle { get; private set; }

        public bool IsDisposed { get; private set; }

        public virtual JniPeerMembers JniPeerMembers => null;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => this.GetType();

        public Class Class => Class.FromType(this.GetType());

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            if (value != IntPtr.Zero)
            {
                this.Handle = value;
            }
        }

        /// <summary>
        /// Always null in this stub, whereas the Android binding wraps the Java object behind the
        /// handle.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

        /// <summary>
        /// A plain C# cast: an incompatible type gives null here, unlike the binding's JavaCast,
        /// which throws InvalidCastException.
        /// </summary>
        public T JavaCast<T>() where T : class, IJavaObject => this as T;

        /// <summary>
        /// Handle keeps its value after Dispose, unlike the Android binding, which sets it to
        /// IntPtr.Zero.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            this.IsDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(long value) => new Long(value);

        public static implicit operator Object(bool value) => new Boolean(value);

        public static implicit operator Object(double value) => new Double(value);

        public static implicit operator Object(float value) => new Float(value);
    }

    public sealed class Class : Object
    {
        private static readonly ConditionalWeakTable<Type, Class> classes = new ConditionalWeakTable<Type, Class>();

        private Class(Type type)
        {
            this.Type = type;
        }

        public Type Type { get; }

        /// <summary>
        /// The .NET type's full name, not a Java class name as java.lang.Class.getName gives.
        /// </summary>
        public string Name => this.Type.FullName;

        public string SimpleName => this.Type.Name;

        public string CanonicalName => this.Type.FullName;

        public static Class FromType(Type type) => classes.GetValue(type, t => new Class(t));

        public override string ToString() => "class " + this.Name;
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? string.Empty;
        }

        public int Length() => this.value.Length;

        public bool ContentEquals(ICharSequence other) => other != null && other.ToString() == this.value;

        public bool ContentEquals(String other) => other != null && other.value == this.value;

        public override string ToString() => this.value;

        public override bool Equals(object obj) => obj is String other && other.value == this.value;

        public override int GetHashCode() => this.value.GetHashCode();
    }

    public abstract class Number : Object
    {
        public abstract int IntValue();

        public abstract long LongValue();

        public abstract double DoubleValue();

        public float FloatValue() => (float)this.DoubleValue();
    }

    public sealed class Integer : Number
    {
        private readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public override int IntValue() => this.value;

        public override long LongValue() => this.value;

        public override double DoubleValue() => this.value;

        public static Integer ValueOf(int value) => new Integer(value);

        public override string ToString() => this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Integer other && other.value == this.value;

        public override int GetHashCode() => this.value;
    }

    public sealed class Long : Number
    {
        private readonly long value;

        public Long(long value)
        {
            this.value = value;
        }

        public override int IntValue() => (int)this.value;

        public override long LongValue() => this.value;

        public override double DoubleValue() => this.value;

        public override string ToString() => this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Long other && other.value == this.value;

        public override int GetHashCode() => this.value.GetHashCode();
    }

    public sealed class Double : Number
    {
        private readonly double value;

        public Double(double value)
        {
            this.value = value;
        }

        public override int IntValue() => (int)this.value;

        public override long LongValue() => (long)this.value;

        public override double DoubleValue() => this.value;

        public override string ToString() => this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Uses ==, so NaN never equals itself and 0.0 equals -0.0; java.lang.Double.equals does
        /// the opposite in both cases.
        /// </summary>
        public override bool Equals(object obj) => obj is Double other && other.value == this.value;

        public override int GetHashCode() => this.value.GetHashCode();
    }

    /// <summary>
    /// Float has no Equals override, so two Floats with the same value are unequal here, unlike
    /// java.lang.Float.equals.
    /// </summary>
    public sealed class Float : Number
    {
        private readonly float value;

        public Float(float value)
        {
            this.value = value;
        }

        public override int IntValue() => (int)this.value;

        public override long LongValue() => (long)this.value;

        public override double DoubleValue() => this.value;

        public override string ToString() => this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public bool BooleanValue() => this.value;

        public static Boolean True { get; } = new Boolean(true);

        public static Boolean False { get; } = new Boolean(false);

        public override string ToString() => this.value ? "true" : "false";

        public override bool Equals(object obj) => obj is Boolean other && other.value == this.value;

        public override int GetHashCode() => this.value.GetHashCode();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action)
        {
            this.action = action;
        }

        public void Run() => this.action?.Invoke();
    }

    /// <summary>
    /// The figures of a phone with a 512 MB heap limit; the used heap is the managed heap.
    /// </summary>
    public sealed class Runtime : Object
    {
        private static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        public long MaxMemory() => 512L * 1024 * 1024;

        public long TotalMemory() => GC.GetTotalMemory(false);

        /// <summary>
        /// Computed as the fixed 512 MB maximum minus the managed heap, unlike Java, where it is
        /// the unused part of the current heap.
        /// </summary>
        public long FreeMemory() => this.MaxMemory() - this.TotalMemory();

        public int AvailableProcessors() => Environment.ProcessorCount;
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException()
        {
        }

        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException()
        {
        }

        public UnsupportedOperationException(string message) : base(message)
        {
        }
    }
}
