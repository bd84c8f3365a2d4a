// Stand-in for Android.Content: contexts, intents, shared preferences (in memory, per name, kept by
// the device) and dialog interfaces.
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string ClipboardService = "clipboard";
        public const string DownloadService = "download";

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Resources Resources => Resources.Current;

        public virtual string PackageName => "prilefen.app.android";

        public virtual Context ApplicationContext => Device.Current.Application;

        public virtual Java.IO.File FilesDir => Folder(Device.Current.FilesFolder);

        public virtual Java.IO.File CacheDir => Folder(Device.Current.CacheFolder);

        public Resources.Theme Theme => new Resources.Theme();

        /// <summary>
        /// The type argument is ignored and a single folder is returned, while Android returns one
        /// folder per storage volume, with the type, when not null, as a subfolder.
        /// </summary>
        public Java.IO.File[] GetExternalFilesDirs(string type) => new[] { Folder(Device.Current.ExternalFilesFolder) };

        /// <summary>
        /// The mode argument is ignored here.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Current.SharedPreferences.GetOrAdd(name, _ => new SharedPreferences());

        public Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name);

        public string GetString(int resId) => this.Resources.GetString(resId);

        public Android.Graphics.Drawables.Drawable GetDrawable(int resId) => this.Resources.GetDrawable(resId);

        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(this, intent, null);

        private static Java.IO.File Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The context is ignored, so no package name is kept, and ClassName gives the .NET type
        /// name rather than the Java class name Android would report.
        /// </summary>
        public ComponentName(Context context, Type type)
        {
            this.Type = type;
        }

        public Type Type { get; }

        public string ClassName => this.Type.FullName;
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent()
        {
        }

        public Intent(string action)
        {
            this.Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.Action = action;
            this.Data = uri;
        }

        public Intent(Context context, Type type)
        {
            this.Component = new ComponentName(context, type);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ComponentName Component { get; set; }

        public Bundle Extras { get; } = new Bundle();

        public ActivityFlags Flags { get; set; }

        public Intent SetAction(string action)
        {
            this.Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri uri)
        {
            this.Data = uri;
            return this;
        }

        public Intent SetType(string type)
        {
            this.Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            this.Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            // Android stores a string array extra, while here the items are joined with commas
            // into one string, which GetStringExtra then returns.
            this.Extras.PutString(name, string.Join(",", value));
            return this;
        }

        public Intent PutExtra(string name, Bundle value)
        {
            this.Extras.PutBundle(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            this.Extras.PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            this.Extras.PutBoolean(name, value);
            return this;
        }

        public Bundle GetBundleExtra(string name) => this.Extras.GetBundle(name);

        public string GetStringExtra(string name) => this.Extras.GetString(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.Extras.PutParcelable("android.intent.extra.INTENT", target);
            chooser.Extras.PutString("android.intent.extra.TITLE", title);
            return chooser;
        }

        public override string ToString() => "Intent { act=" + this.Action + (this.Data != null ? " dat=" + this.Data : string.Empty) + (this.Type != null ? " typ=" + this.Type : string.Empty) + (this.Component != null ? " cmp=" + this.Component.ClassName : string.Empty) + " " + this.Extras + " }";
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);
        string GetString(string key, string defaultValue);
        int GetInt(string key, int defaultValue);
        long GetLong(string key, long defaultValue);
        float GetFloat(string key, float defaultValue);
        bool GetBoolean(string key, bool defaultValue);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    /// <summary>One named preferences file; typed values as Android keeps them (a wrong type throws).</summary>
    public sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public IDictionary<string, object> All
        {
            get
            {
                lock (this.values)
                {
                    return new Dictionary<string, object>(this.values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (this.values)
            {
                return this.values.ContainsKey(key);
            }
        }

        private T Get<T>(string key, T defaultValue)
        {
            lock (this.values)
            {
                if (!this.values.TryGetValue(key, out var value))
                {
                    return defaultValue;
                }
                if (value is T typed)
                {
                    return typed;
                }
                if (value == null && default(T) == null)
                {
                    return default;
                }
                throw new InvalidCastException("Preference " + key + " is a " + value?.GetType().Name + ", not a " + typeof(T).Name);
            }
        }

        public string GetString(string key, string defaultValue) => this.Get(key, defaultValue);

        public int GetInt(string key, int defaultValue) => this.Get(key, defaultValue);

        public long GetLong(string key, long defaultValue) => this.Get(key, defaultValue);

        public float GetFloat(string key, float defaultValue) => this.Get(key, defaultValue);

        public bool GetBoolean(string key, bool defaultValue) => this.Get(key, defaultValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences preferences;

            private readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                this.changes.Add(values => values[key] = value);
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? this.Remove(key) : this.Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => this.Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => this.Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => this.Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => this.Put(key, value);

            public ISharedPreferencesEditor Remove(string key)
            {
                this.changes.Add(values => values.Remove(key));
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                // Clear is queued in call order here, so it also wipes values put earlier in the
                // same edit. Android applies clear first, before the editor's puts and removes,
                // whatever the call order.
                this.changes.Add(values => values.Clear());
                return this;
            }

            public bool Commit()
            {
                lock (this.preferences.values)
                {
                    foreach (var change in this.changes)
                    {
                        change(this.preferences.values);
                    }
                }
                this.changes.Clear();
                return true;
            }

            public void Apply() => this.Commit();
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            this.Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            this.Label = label;
            this.Text = text;
        }

        public string Label { get; }

        public string Text { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    /// <summary>The clipboard keeps the last text it was given on the device.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip
        {
            // Reading builds a new clip with a null label, so the label given when the clip was
            // set is lost, while Android keeps it.
            get => Device.Current.Clipboard == null ? null : ClipData.NewPlainText(null, Device.Current.Clipboard);
            set => Device.Current.Clipboard = value?.Text;
        }
    }
}
