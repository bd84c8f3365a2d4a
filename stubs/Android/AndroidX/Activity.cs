// Stand-in for AndroidX.Activity and AndroidX.AppCompat.App activities: back dispatching through
// registered callbacks, activity results through launchers, and the AppCompat night-mode setting.
using Android.App;
using Android.Content;
using Android.StandIn;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        private readonly List<OnBackPressedDispatcher> dispatchers = new List<OnBackPressedDispatcher>();

        protected OnBackPressedCallback(bool enabled)
        {
            this.Enabled = enabled;
        }

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();

        public void Remove()
        {
            foreach (var dispatcher in this.dispatchers.ToList())
            {
                dispatcher.Remove(this);
            }
            this.dispatchers.Clear();
        }

        internal void AddedTo(OnBackPressedDispatcher dispatcher) => this.dispatchers.Add(dispatcher);
    }

    /// <summary>The last added enabled callback handles back; with none, the fallback (finish) runs.</summary>
    public class OnBackPressedDispatcher : Java.Lang.Object
    {
        private readonly List<(OnBackPressedCallback Callback, AndroidX.Lifecycle.ILifecycleOwner Owner)> callbacks = new List<(OnBackPressedCallback, AndroidX.Lifecycle.ILifecycleOwner)>();

        private readonly Action fallback;

        public OnBackPressedDispatcher(Action fallback)
        {
            this.fallback = fallback;
        }

        public void AddCallback(OnBackPressedCallback callback) => this.AddCallback(null, callback);

        public void AddCallback(AndroidX.Lifecycle.ILifecycleOwner owner, OnBackPressedCallback callback)
        {
            // Callbacks with an owner stay where they were registered and are filtered by the
            // owner's state at each back press. AndroidX instead adds them only once the owner is
            // started and drops them when it stops, so a restart moves them to the top. It also
            // ignores an owner that is already destroyed.
            this.callbacks.Add((callback, owner));
            callback.AddedTo(this);
        }

        internal void Remove(OnBackPressedCallback callback) => this.callbacks.RemoveAll(c => c.Callback == callback);

        public bool HasEnabledCallbacks => this.callbacks.Any(this.IsActive);

        private bool IsActive((OnBackPressedCallback Callback, AndroidX.Lifecycle.ILifecycleOwner Owner) entry)
        {
            if (!entry.Callback.Enabled)
            {
                return false;
            }
            return entry.Owner == null || entry.Owner.Lifecycle.CurrentState.IsAtLeast(AndroidX.Lifecycle.Lifecycle.State.Started);
        }

        public void OnBackPressed()
        {
            this.callbacks.RemoveAll(c => c.Owner != null && c.Owner.Lifecycle.CurrentState == AndroidX.Lifecycle.Lifecycle.State.Destroyed);
            for (var index = this.callbacks.Count - 1; index >= 0; index--)
            {
                if (this.IsActive(this.callbacks[index]))
                {
                    this.callbacks[index].Callback.HandleOnBackPressed();
                    return;
                }
            }
            this.fallback();
        }
    }

    public class ComponentActivity : Android.App.Activity, AndroidX.Lifecycle.ILifecycleOwner, AndroidX.Lifecycle.IViewModelStoreOwner
    {
        private readonly List<(int RequestCode, Action<int, Intent> Callback)> resultCallbacks = new List<(int, Action<int, Intent>)>();

        public ComponentActivity()
        {
            this.OnBackPressedDispatcher = new OnBackPressedDispatcher(base.OnBackPressed);
        }

        public OnBackPressedDispatcher OnBackPressedDispatcher { get; }

        public AndroidX.Lifecycle.ViewModelStore ViewModelStore { get; } = new AndroidX.Lifecycle.ViewModelStore();

        public AndroidX.Lifecycle.Lifecycle Lifecycle => new AndroidX.Lifecycle.OwnerLifecycle(() => this.LifecycleState switch
        {
            -1 => AndroidX.Lifecycle.Lifecycle.State.Destroyed,
            0 => AndroidX.Lifecycle.Lifecycle.State.Initialized,
            1 => AndroidX.Lifecycle.Lifecycle.State.Created,
            2 => AndroidX.Lifecycle.Lifecycle.State.Started,
            _ => AndroidX.Lifecycle.Lifecycle.State.Resumed
        });

        public override void OnBackPressed() => this.OnBackPressedDispatcher.OnBackPressed();

        /// <summary>
        /// No lifecycle check here; AndroidX throws IllegalStateException when an activity
        /// registers after it has reached STARTED.
        /// </summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) => this.CreateLauncher(contract, callback);

        internal ActivityResultLauncher CreateLauncher(ActivityResultContract contract, IActivityResultCallback callback)
        {
            var requestCode = 0x10000 + this.resultCallbacks.Count;
            this.resultCallbacks.Add((requestCode, (resultCode, data) => callback.OnActivityResult(contract.ParseResult(resultCode, data))));
            return new ActivityResultLauncher(input => this.StartActivityForResult(contract.CreateIntent(this, input), requestCode));
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            foreach (var entry in this.resultCallbacks.Where(c => c.RequestCode == requestCode))
            {
                entry.Callback((int)resultCode, data);
            }
        }
    }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback : Android.Runtime.IJavaObject
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    public class ActivityResultLauncher : Java.Lang.Object
    {
        private readonly Action<Java.Lang.Object> launch;

        public ActivityResultLauncher(Action<Java.Lang.Object> launch)
        {
            this.launch = launch;
        }

        public void Launch(Java.Lang.Object input) => this.launch(input);

        /// <summary>
        /// Empty in this stub, so the callback keeps receiving results; AndroidX removes it from
        /// the registry.
        /// </summary>
        public void Unregister()
        {
        }
    }

    public class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data)
        {
            this.ResultCode = resultCode;
            this.Data = data;
        }

        public int ResultCode { get; }

        public Intent Data { get; }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object
    {
        public abstract Intent CreateIntent(Context context, Java.Lang.Object input);

        public abstract Java.Lang.Object ParseResult(int resultCode, Intent intent);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }

        /// <summary>
        /// Ignores the handle and ownership, unlike the binding, which wraps the existing Java
        /// object.
        /// </summary>
        public AppCompatActivity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// Holds the toolbar itself; AndroidX exposes an ActionBar that wraps the toolbar given to
        /// SetSupportActionBar.
        /// </summary>
        public AndroidX.AppCompat.Widget.Toolbar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => this.SupportActionBar = toolbar;
    }

    /// <summary>The app-wide night mode; changing it redraws the activities in the new mode.</summary>
    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightAuto = 0;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;
        public const int ModeNightUnspecified = -100;

        private static int defaultNightMode = ModeNightUnspecified;

        public static bool CompatVectorFromResourcesEnabled { get; set; }

        /// <summary>"System" follows the device, which is in night mode.</summary>
        public static int DefaultNightMode
        {
            get => defaultNightMode;
            set
            {
                var changed = defaultNightMode != value && defaultNightMode != ModeNightUnspecified;
                defaultNightMode = value;
                Device.Current.IsNightMode = value != ModeNightNo;
                if (changed)
                {
                    foreach (var activity in Device.Current.Windows.OfType<AppCompatActivity>().ToList())
                    {
                        activity.Recreate();
                    }
                }
            }
        }
    }
}
