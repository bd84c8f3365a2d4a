// Stand-in for Android.OS: bundles, the main looper and handlers (backed by the device's UI queue),
// build information and storage state.
using Android.StandIn;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    /// <summary>A key/value map of Java objects, as Android keeps it.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();

        public Bundle()
        {
        }

        public Bundle(Bundle source)
        {
            if (source != null)
            {
                foreach (var entry in source.values)
                {
                    this.values[entry.Key] = entry.Value;
                }
            }
        }

        public int Size() => this.values.Count;

        public bool IsEmpty => this.values.Count == 0;

        public ICollection<string> KeySet() => this.values.Keys.ToList();

        public bool ContainsKey(string key) => this.values.ContainsKey(key);

        public Java.Lang.Object Get(string key) => this.values.TryGetValue(key, out var value) ? value : null;

        public void Remove(string key) => this.values.Remove(key);

        public void Clear() => this.values.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var entry in bundle.values)
            {
                this.values[entry.Key] = entry.Value;
            }
        }

        public void PutString(string key, string value) => this.values[key] = value == null ? null : new Java.Lang.String(value);

        public string GetString(string key) => this.Get(key)?.ToString();

        public string GetString(string key, string defaultValue) => this.Get(key)?.ToString() ?? defaultValue;

        public void PutInt(string key, int value) => this.values[key] = new Java.Lang.Integer(value);

        public int GetInt(string key) => this.GetInt(key, 0);

        /// <summary>
        /// Any stored number is converted, so a value put with PutLong or PutDouble reads back
        /// here, and the same holds for GetLong, GetDouble and GetFloat; Android gives the default
        /// unless the stored value has the requested type.
        /// </summary>
        public int GetInt(string key, int defaultValue) => this.Get(key) is Java.Lang.Number number ? number.IntValue() : defaultValue;

        public void PutLong(string key, long value) => this.values[key] = new Java.Lang.Long(value);

        public long GetLong(string key) => this.GetLong(key, 0);

        public long GetLong(string key, long defaultValue) => this.Get(key) is Java.Lang.Number number ? number.LongValue() : defaultValue;

        public void PutDouble(string key, double value) => this.values[key] = new Java.Lang.Double(value);

        public double GetDouble(string key) => this.GetDouble(key, 0);

        public double GetDouble(string key, double defaultValue) => this.Get(key) is Java.Lang.Number number ? number.DoubleValue() : defaultValue;

        public void PutFloat(string key, float value) => this.values[key] = new Java.Lang.Float(value);

        public float GetFloat(string key) => this.Get(key) is Java.Lang.Number number ? number.FloatValue() : 0;

        public void PutBoolean(string key, bool value) => this.values[key] = new Java.Lang.Boolean(value);

        public bool GetBoolean(string key) => this.GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => this.Get(key) is Java.Lang.Boolean value ? value.BooleanValue() : defaultValue;

        public void PutBundle(string key, Bundle value) => this.values[key] = value;

        public Bundle GetBundle(string key) => this.Get(key) as Bundle;

        /// <summary>
        /// A value that is not a Java.Lang.Object is stored as null in this stub, unlike Android,
        /// which keeps the parcelable.
        /// </summary>
        public void PutParcelable(string key, IParcelable value) => this.values[key] = value as Java.Lang.Object;

        public Java.Lang.Object GetParcelable(string key) => this.Get(key);

        public override string ToString() => "Bundle[" + string.Join(", ", this.values.Select(e => e.Key + "=" + e.Value)) + "]";
    }

    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Looper mainLooper = new Looper();

        private Looper()
        {
        }

        public static Looper MainLooper => mainLooper;

        public static Looper MyLooper() => Device.Current.Loop.IsUiThread ? mainLooper : null;

        public bool IsCurrentThread => Device.Current.Loop.IsUiThread;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        /// <summary>
        /// The looper is ignored: every post goes to the device's UI queue, whereas Android posts
        /// to the given looper's queue.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Device.Current.Loop.Enqueue(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => this.Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMilliseconds)
        {
            Device.Current.Loop.EnqueueDelayed(action, delayMilliseconds);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMilliseconds) => this.PostDelayed(runnable.Run, delayMilliseconds);

        /// <summary>
        /// Empty in this stub: work already posted still runs, unlike Android, which drops the
        /// pending callbacks and messages.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static string Manufacturer => "StandIn";

        public static string Model => "Phone";

        public static class VERSION
        {
            /// <summary>
            /// Fixed values, whereas Android reports the running device's SDK level and release.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;

            public static string Release => "14";
        }
    }

    /// <summary>The device has no removable storage: its one external folder is emulated.</summary>
    public static class Environment
    {
        public const string MediaMounted = "mounted";

        public static string GetExternalStorageState(Java.IO.File path) => MediaMounted;

        public static bool InvokeIsExternalStorageEmulated(Java.IO.File path) => true;

        public static bool InvokeIsExternalStorageRemovable(Java.IO.File path) => false;
    }
}
