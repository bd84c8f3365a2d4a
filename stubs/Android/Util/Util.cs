// Stand-in for Android.Util, Android.Net and the system services the app asks the context for.
namespace Android.Util
{
    /// <summary>A phone screen: 1080 x 2340 pixels at 2.625 pixels per dp (411 x 891 dp).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;

        public float ScaledDensity { get; set; } = 2.625f;

        public int DensityDpi { get; set; } = 420;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 2340;

        public float Xdpi { get; set; } = 420f;

        public float Ydpi { get; set; } = 420f;
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }

        public int ResourceId { get; set; }

        /// <summary>
        /// Any unit other than the five named, even an int outside the enum cast to it, is
        /// converted as millimetres here; Android returns 0 for an unknown unit.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Px => value,
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72f,
            ComplexUnitType.In => value * metrics.Xdpi,
            _ => value * metrics.Xdpi / 25.4f
        };
    }

    public static class Log
    {
        /// <summary>
        /// Nothing is written and 0 comes back; Android's Log writes to the system log and returns
        /// the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string message) => 0;

        public static int Info(string tag, string message) => 0;

        public static int Warn(string tag, string message) => 0;

        public static int Error(string tag, string message) => 0;
    }

    /// <summary>A least-recently-used map limited by the sizes its subclass reports.</summary>
    public class LruCache : Java.Lang.Object
    {
        private readonly LinkedList<(Java.Lang.Object Key, Java.Lang.Object Value)> entries = new LinkedList<(Java.Lang.Object, Java.Lang.Object)>();

        private int size;

        public LruCache(int maxSize)
        {
            this.MaxSize = maxSize;
        }

        public int MaxSize { get; }

        protected virtual int SizeOf(Java.Lang.Object key, Java.Lang.Object value) => 1;

        protected virtual void EntryRemoved(bool evicted, Java.Lang.Object key, Java.Lang.Object oldValue, Java.Lang.Object newValue)
        {
        }

        public Java.Lang.Object Get(Java.Lang.Object key)
        {
            lock (this.entries)
            {
                var node = this.Find(key);
                if (node == null)
                {
                    return null;
                }
                this.entries.Remove(node);
                this.entries.AddFirst(node);
                return node.Value.Value;
            }
        }

        /// <summary>
        /// Null keys and values are accepted here; Android's LruCache throws for either, and it
        /// also throws when SizeOf reports a negative size.
        /// </summary>
        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            Java.Lang.Object previous = null;
            var evicted = new List<(Java.Lang.Object Key, Java.Lang.Object Value)>();
            lock (this.entries)
            {
                var node = this.Find(key);
                if (node != null)
                {
                    previous = node.Value.Value;
                    this.size -= this.SizeOf(key, previous);
                    this.entries.Remove(node);
                }
                this.entries.AddFirst((key, value));
                this.size += this.SizeOf(key, value);
                while (this.size > this.MaxSize && this.entries.Last != null)
                {
                    var last = this.entries.Last.Value;
                    this.entries.RemoveLast();
                    this.size -= this.SizeOf(last.Key, last.Value);
                    evicted.Add(last);
                }
            }
            if (previous != null)
            {
                this.EntryRemoved(false, key, previous, value);
            }
            foreach (var entry in evicted)
            {
                this.EntryRemoved(true, entry.Key, entry.Value, null);
            }
            return previous;
        }

        private LinkedListNode<(Java.Lang.Object Key, Java.Lang.Object Value)> Find(Java.Lang.Object key)
        {
            for (var node = this.entries.First; node != null; node = node.Next)
            {
                if (Equals(node.Value.Key, key))
                {
                    return node;
                }
            }
            return null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string value;

        private Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string value) => new Uri(value);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => System.Uri.TryCreate(this.value, UriKind.Absolute, out var uri) ? uri.Scheme : null;

        public string Host => System.Uri.TryCreate(this.value, UriKind.Absolute, out var uri) ? uri.Host : null;

        /// <summary>
        /// A relative string comes back whole, query and fragment included, while Android returns
        /// only its path part.
        /// </summary>
        public string Path => System.Uri.TryCreate(this.value, UriKind.Absolute, out var uri) ? uri.AbsolutePath : this.value;

        /// <summary>
        /// An absolute URI with no query gives an empty string here, where Android gives null.
        /// </summary>
        public string Query => System.Uri.TryCreate(this.value, UriKind.Absolute, out var uri) ? uri.Query.TrimStart('?') : null;

        public string GetQueryParameter(string key) => System.Web.HttpUtility.ParseQueryString(this.Query ?? string.Empty)[key];

        public override string ToString() => this.value;

        public override bool Equals(object obj) => obj is Uri other && other.value == this.value;

        public override int GetHashCode() => this.value.GetHashCode();
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsAvailable { get; set; }

        public bool IsConnected { get; set; }
    }

    /// <summary>The device has Wi-Fi and no mobile network.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo GetNetworkInfo(ConnectivityType type) => type == ConnectivityType.Wifi ? new NetworkInfo { IsAvailable = true, IsConnected = true } : null;

        public NetworkInfo ActiveNetworkInfo => this.GetNetworkInfo(ConnectivityType.Wifi);
    }
}

namespace Android.StandIn
{
    public static class SystemServices
    {
        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            { Android.Content.Context.InputMethodService, new Android.Views.InputMethods.InputMethodManager() },
            { Android.Content.Context.ConnectivityService, new Android.Net.ConnectivityManager() },
            { Android.Content.Context.ClipboardService, new Android.Content.ClipboardManager() }
        };

        public static Java.Lang.Object Get(string name) => services.TryGetValue(name, out var service) ? service : null;
    }
}
