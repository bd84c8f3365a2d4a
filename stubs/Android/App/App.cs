// Stand-in for Android.App: the application object, activities (with the lifecycle the device
// drives: create, start, resume, pause, stop, destroy, results), dialogs as windows on the device,
// and the manifest attributes.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    /// <summary>The styles a dialog fragment's window can take (DialogFragment.SetStyle).</summary>
    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1,
        NoFrame = 2,
        NoInput = 3
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper, IWindowContent
    {
        private readonly Views.Window window;

        private readonly FrameLayoutContent content;

        public Activity()
        {
            this.content = new FrameLayoutContent(this);
            this.window = new Views.Window(this.content);
        }

        /// <summary>
        /// The handle and ownership are ignored and a fresh activity is built, whereas in
        /// Xamarin.Android this constructor wraps an existing Java object.
        /// </summary>
        public Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        public Application Application => Device.Current.Application;

        public override Context ApplicationContext => this.Application;

        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        public Views.Window Window => this.window;

        public IWindowManager WindowManager { get; } = new Views.WindowManager();

        public MenuInflater MenuInflater => new MenuInflater(this);

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public string Title { get; set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        /// <summary>Where the activity is in its lifecycle (0 none, 1 created, 2 started, 3 resumed, -1 destroyed).</summary>
        public int LifecycleState { get; private set; }

        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        internal Activity Caller { get; set; }

        internal int CallerRequestCode { get; set; } = -1;

        View IWindowContent.ContentView => this.content;

        public IMenu OptionsMenu { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed() => this.Finish();

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public void SetContentView(int layoutResId)
        {
            this.content.RemoveAllViews();
            this.CreateInflater().Inflate(layoutResId, this.content, true);
        }

        public void SetContentView(View view)
        {
            this.content.RemoveAllViews();
            this.content.AddView(view);
        }

        /// <summary>The inflater for the activity's own layouts; fragment containers go to its fragment manager.</summary>
        internal virtual LayoutInflater CreateInflater() => LayoutInflater.From(this);

        public T FindViewById<T>(int id) where T : View => this.content.FindViewById<T>(id);

        public View FindViewById(int id) => this.content.FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.Current.Loop.IsUiThread)
            {
                action();
            }
            else
            {
                Device.Current.Loop.Enqueue(action);
            }
        }

        public void RunOnUiThread(Java.Lang.IRunnable runnable) => this.RunOnUiThread(runnable.Run);

        public void SetResult(Result resultCode) => this.SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.ResultCode = resultCode;
            this.ResultData = data;
        }

        public override void StartActivity(Intent intent) => Device.Current.StartActivity(this, intent, null);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(this, intent, requestCode);

        public virtual void Finish()
        {
            if (!this.IsFinishing)
            {
                this.IsFinishing = true;
                Device.Current.Loop.Enqueue(() => Device.Current.FinishActivity(this));
            }
        }

        public void Recreate() => Device.Current.Loop.Enqueue(() => Device.Current.RecreateActivity(this));

        /// <summary>
        /// An empty body in this stub, so OptionsMenu keeps the menu built once in MoveTo; Android
        /// rebuilds the options menu here, calling OnCreateOptionsMenu again.
        /// </summary>
        public void InvalidateOptionsMenu()
        {
        }

        /// <summary>The device moves the activity through its lifecycle.</summary>
        internal void MoveTo(int state, Bundle savedInstanceState = null)
        {
            while (this.LifecycleState < state)
            {
                switch (this.LifecycleState)
                {
                    case 0:
                        this.OnCreate(savedInstanceState);
                        this.LifecycleState = 1;
                        this.OnLifecycleChanged();
                        var menu = new Views.Menu();
                        if (this.OnCreateOptionsMenu(menu))
                        {
                            menu.SetSelectionHandler(this.OnOptionsItemSelected);
                            this.OptionsMenu = menu;
                        }
                        break;
                    case 1:
                        this.OnStart();
                        this.LifecycleState = 2;
                        this.OnLifecycleChanged();
                        break;
                    case 2:
                        this.OnResume();
                        this.LifecycleState = 3;
                        this.OnLifecycleChanged();
                        break;
                }
            }
            while (this.LifecycleState > state && this.LifecycleState > 0)
            {
                switch (this.LifecycleState)
                {
                    case 3:
                        this.LifecycleState = 2;
                        this.OnLifecycleChanged();
                        this.OnPause();
                        break;
                    case 2:
                        this.LifecycleState = 1;
                        this.OnLifecycleChanged();
                        this.OnStop();
                        break;
                    case 1:
                        this.LifecycleState = -1;
                        this.OnLifecycleChanged();
                        this.OnDestroy();
                        this.IsDestroyed = true;
                        break;
                }
            }
        }

        /// <summary>Lets the fragment layer follow the activity's state.</summary>
        internal virtual void OnLifecycleChanged()
        {
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => this.OnActivityResult(requestCode, resultCode, data);

        private sealed class FrameLayoutContent : Android.Widget.FrameLayout
        {
            public FrameLayoutContent(Context context) : base(context)
            {
                this.Id = Android.Resource.Id.Content;
            }
        }
    }

    /// <summary>A window with its own content; Show puts it on the device's screen, Dismiss takes it off.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface, IWindowContent
    {
        private readonly Android.Widget.FrameLayout content;

        private IDialogInterfaceOnKeyListener keyListener;

        private IDialogInterfaceOnDismissListener dismissListener;

        private IDialogInterfaceOnCancelListener cancelListener;

        public Dialog(Context context) : this(context, 0)
        {
        }

        /// <summary>
        /// The theme id is ignored in this stub, unlike Android, which applies it to the dialog's
        /// window.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            this.Context = context;
            this.content = new Android.Widget.FrameLayout(context);
            this.Window = new Views.Window(this.content);
        }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public event EventHandler ShowEvent;

        public Context Context { get; }

        public Views.Window Window { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        View IWindowContent.ContentView => this.content;

        public void SetContentView(View view)
        {
            this.content.RemoveAllViews();
            this.content.AddView(view);
        }

        public void SetContentView(int layoutResId)
        {
            this.content.RemoveAllViews();
            LayoutInflater.From(this.Context).Inflate(layoutResId, this.content, true);
        }

        public T FindViewById<T>(int id) where T : View => this.content.FindViewById<T>(id);

        public void SetCancelable(bool flag) => this.Cancelable = flag;

        /// <summary>
        /// An empty body: a touch outside never cancels this stub, unlike Android, where passing
        /// true makes an outside touch cancel the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        /// <summary>
        /// The title is dropped in this stub, while Android shows it in the dialog's title area.
        /// </summary>
        public void SetTitle(string title)
        {
        }

        public void SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => this.keyListener = listener;

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => this.dismissListener = listener;

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => this.cancelListener = listener;

        public virtual void Show()
        {
            if (this.IsShowing)
            {
                return;
            }
            // OnCreate runs on every Show here, also after a Dismiss, while Android calls a
            // dialog's OnCreate only the first time it is shown.
            this.OnCreate(null);
            this.IsShowing = true;
            Device.Current.ShowWindow(this);
            this.ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void Hide() => Device.Current.HideWindow(this);

        public virtual void Dismiss()
        {
            if (!this.IsShowing)
            {
                return;
            }
            this.IsShowing = false;
            Device.Current.HideWindow(this);
            this.DismissEvent?.Invoke(this, EventArgs.Empty);
            this.dismissListener?.OnDismiss(this);
        }

        public void Cancel()
        {
            this.CancelEvent?.Invoke(this, EventArgs.Empty);
            this.cancelListener?.OnCancel(this);
            this.Dismiss();
        }

        /// <summary>The back key: the key listener sees it first (down, then up), else a cancelable dialog is cancelled.</summary>
        public virtual void OnBackPressed()
        {
            if (this.keyListener != null)
            {
                var down = this.keyListener.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
                var up = this.keyListener.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
                if (down || up)
                {
                    return;
                }
            }
            if (this.Cancelable)
            {
                this.Cancel();
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool AllowBackup { get; set; }

        public bool UsesCleartextTraffic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public bool Exported { get; set; }

        public string Label { get; set; }

        public string Theme { get; set; }

        public bool HardwareAccelerated { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public string ParentActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }

        public bool Enabled { get; set; }

        public string ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            this.Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public string Value { get; set; }

        public string Resource { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.Content
{
    public interface IDialogInterfaceOnKeyListener : Android.Runtime.IJavaObject
    {
        bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        KeyboardHidden = 32,
        ScreenSize = 1024,
        ScreenLayout = 256,
        SmallestScreenSize = 2048,
        UiMode = 512
    }
}

namespace Android
{
    /// <summary>The platform's own resource ids (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
            public const int Message = 0x0102000b;
            public const int Title = 0x01020016;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Home = 0x0102002c;
            public const int Custom = 0x0102002b;

            /// <summary>The name the host shows for a platform id, or null.</summary>
            public static string NameOf(int id) => typeof(Id).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name.ToLowerInvariant();
        }

        public sealed class Attribute
        {
            public const int StateEnabled = 0x0101009e;
            public const int StateChecked = 0x010100a0;
            public const int StateSelected = 0x010100a1;
            public const int StatePressed = 0x010100a7;
            public const int StateFocused = 0x0101009c;
            public const int SelectableItemBackground = 0x0101030e;
            public const int ColorPrimary = 0x01010433;
        }
    }
}
