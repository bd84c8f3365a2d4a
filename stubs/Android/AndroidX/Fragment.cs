// Stand-in for AndroidX.Fragment.App: fragments with Android's lifecycle (attach, create, create
// view, start, resume and back down), fragment managers with transactions, a back stack and
// fragment results, dialog fragments shown as dialogs, and the fragment-hosting activity.
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;
using AndroidX.Activity;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Lifecycle;

namespace AndroidX.Fragment.App
{
    /// <summary>Fragment states, in order.</summary>
    internal static class FragmentState
    {
        public const int Destroyed = -1;
        public const int Initializing = 0;
        public const int Created = 1;
        public const int ViewCreated = 2;
        public const int Started = 3;
        public const int Resumed = 4;
    }

    public interface IFragmentResultListener : Android.Runtime.IJavaObject
    {
        void OnFragmentResult(string requestKey, Bundle result);
    }

    public static class FragmentFactory
    {
        /// <summary>Creates a fragment from its class name (managed name, or the name it is registered under).</summary>
        public static Fragment Instantiate(string className)
        {
            // AndroidX throws Fragment.InstantiationException with this message, not
            // IllegalArgumentException.
            var type = FindType(className) ?? throw new Java.Lang.IllegalArgumentException("Unable to instantiate fragment " + className + ": make sure class name exists");
            return (Fragment)Activator.CreateInstance(type);
        }

        internal static Type FindType(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(className, false, true);
                if (type != null)
                {
                    return type;
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException exception)
                {
                    return exception.Types.Where(t => t != null);
                }
            }).FirstOrDefault(t => typeof(Fragment).IsAssignableFrom(t) && string.Equals(
                (System.Reflection.CustomAttributeExtensions.GetCustomAttribute<Android.Runtime.RegisterAttribute>(t)?.Name ?? t.FullName).Replace('/', '.'), className, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Fragment : Java.Lang.Object, ILifecycleOwner, IViewModelStoreOwner
    {
        private FragmentManager childFragmentManager;

        public Fragment()
        {
        }

        public Fragment(int contentLayoutId)
        {
            this.ContentLayoutId = contentLayoutId;
        }

        protected Fragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal int ContentLayoutId { get; }

        /// <summary>The container view a layout placed the fragment in.</summary>
        internal ViewGroup ContainerView { get; set; }

        internal int State { get; set; } = FragmentState.Initializing;

        public FragmentActivity Activity { get; internal set; }

        public Context Context => this.Activity;

        /// <summary>
        /// Falls back to the application's or the current resources when the fragment has no
        /// activity; AndroidX's Fragment uses requireContext here and throws IllegalStateException
        /// when the fragment is not attached.
        /// </summary>
        public Android.Content.Res.Resources Resources => (this.Activity ?? (Context)Device.Current.Application)?.Resources ?? Android.Content.Res.Resources.Current;

        public Bundle Arguments { get; set; }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        /// <summary>The container's id (or the id given in the layout).</summary>
        public int Id { get; internal set; }

        public FragmentManager ParentFragmentManager { get; internal set; }

        public FragmentManager FragmentManager => this.ParentFragmentManager;

        public Fragment ParentFragment => this.ParentFragmentManager?.HostFragment;

        public FragmentManager ChildFragmentManager => this.childFragmentManager ??= new FragmentManager(this);

        public bool IsAdded => this.ParentFragmentManager != null && this.State >= FragmentState.Created && !this.IsRemoving;

        public bool IsResumed => this.State == FragmentState.Resumed;

        public bool IsHidden { get; internal set; }

        public bool IsRemoving { get; internal set; }

        public bool IsDetached { get; internal set; }

        /// <summary>
        /// Always false in this stub, so no state-loss check ever trips; AndroidX reports true once
        /// the host has saved its state.
        /// </summary>
        public bool IsStateSaved => false;

        public bool IsVisible => this.IsAdded && !this.IsHidden && this.View != null && this.View.IsAttachedToWindow && this.View.Visibility == ViewStates.Visible;

        public bool UserVisibleHint { get; set; } = true;

        public bool RetainInstance { get; set; }

        public ViewModelStore ViewModelStore { get; } = new ViewModelStore();

        public AndroidX.Lifecycle.Lifecycle Lifecycle => new OwnerLifecycle(() => this.State switch
        {
            FragmentState.Destroyed => AndroidX.Lifecycle.Lifecycle.State.Destroyed,
            FragmentState.Initializing => AndroidX.Lifecycle.Lifecycle.State.Initialized,
            FragmentState.Created or FragmentState.ViewCreated => AndroidX.Lifecycle.Lifecycle.State.Created,
            FragmentState.Started => AndroidX.Lifecycle.Lifecycle.State.Started,
            _ => AndroidX.Lifecycle.Lifecycle.State.Resumed
        });

        /// <summary>
        /// Returns the fragment itself, so after DestroyView this owner reports Created rather than
        /// Destroyed; AndroidX gives a separate view owner that is destroyed with the view.
        /// </summary>
        public ILifecycleOwner ViewLifecycleOwner => this;

        public LayoutInflater LayoutInflater => LayoutInflater.For(this.Activity, this.ChildFragmentManager);

        public FragmentActivity RequireActivity() => this.Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");

        public Context RequireContext() => this.RequireActivity();

        public View RequireView() => this.View ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " did not return a View from onCreateView() or this was called before onCreateView().");

        public Fragment RequireParentFragment() => this.ParentFragment ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " is not a child Fragment.");

        public Bundle RequireArguments() => this.Arguments ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " does not have any arguments.");

        public string GetString(int resId) => this.Resources.GetString(resId);

        /// <summary>
        /// Empty in this stub; AndroidX records the flag so that the host calls OnCreateOptionsMenu
        /// and OnOptionsItemSelected, and this call alone makes neither happen here.
        /// </summary>
        public void SetHasOptionsMenu(bool hasMenu)
        {
        }

        public void StartActivity(Intent intent) => this.RequireActivity().StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => this.RequireActivity().StartActivityForResult(intent, requestCode);

        /// <summary>
        /// The launcher is registered only at its first Launch, and at any point in the lifecycle;
        /// AndroidX requires registration before the fragment is created and throws
        /// IllegalStateException after that.
        /// </summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback)
        {
            ActivityResultLauncher launcher = null;
            return new ActivityResultLauncher(input =>
            {
                launcher ??= this.RequireActivity().CreateLauncher(contract, callback);
                launcher.Launch(input);
            });
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            this.ContentLayoutId != 0 ? inflater.Inflate(this.ContentLayoutId, container, false) : null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public override string ToString() => this.GetType().Name + "{" + this.Tag + "}";

        /// <summary>Creates the fragment's view (dialog fragments put it into their dialog).</summary>
        internal virtual void CreateView(ViewGroup container)
        {
            var view = this.OnCreateView(this.LayoutInflater, container, null);
            if (view != null)
            {
                this.View = view;
                if (view.Parent == null)
                {
                    container?.AddView(view);
                }
                if (this.IsHidden)
                {
                    view.Visibility = ViewStates.Gone;
                }
                // Saved state is always null here and OnViewStateRestored is never called by this
                // code; AndroidX calls onViewStateRestored after onViewCreated, with null on a
                // first creation.
                this.OnViewCreated(view, null);
            }
        }

        internal virtual void DestroyView()
        {
            this.OnDestroyView();
            if (this.View?.Parent is ViewGroup parent)
            {
                parent.RemoveView(this.View);
            }
            this.View = null;
        }

        internal virtual void Started()
        {
        }

        internal virtual void Stopped()
        {
        }
    }

    public class FragmentContainerView : Android.Widget.FrameLayout
    {
        public FragmentContainerView(Context context) : base(context)
        {
        }

        public FragmentContainerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Always null in this stub; AndroidX returns the fragment shown in this container.
        /// </summary>
        public T GetFragment<T>() where T : Fragment => null;
    }

    public class FragmentActivity : ComponentActivity
    {
        public FragmentActivity()
        {
            this.SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        internal override LayoutInflater CreateInflater() => LayoutInflater.For(this, this.SupportFragmentManager);

        internal override void OnLifecycleChanged()
        {
            this.SupportFragmentManager.HostStateChanged();
        }

        internal int FragmentHostState => this.LifecycleState switch
        {
            -1 => FragmentState.Destroyed,
            0 => FragmentState.Initializing,
            1 => FragmentState.ViewCreated,
            2 => FragmentState.Started,
            _ => FragmentState.Resumed
        };
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentFade = 4099;
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentClose = 8194;

        private readonly FragmentManager manager;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal List<(string Op, int ContainerId, Fragment Fragment, string Tag)> Operations { get; } = new List<(string, int, Fragment, string)>();

        internal string BackStackName { get; private set; }

        internal bool AddedToBackStack { get; private set; }

        private FragmentTransaction Op(string op, int containerId, Fragment fragment, string tag)
        {
            this.Operations.Add((op, containerId, fragment, tag));
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => this.Op("add", containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => this.Op("add", containerViewId, fragment, tag);

        public FragmentTransaction Add(Fragment fragment, string tag) => this.Op("add", 0, fragment, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => this.Op("replace", containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => this.Op("replace", containerViewId, fragment, tag);

        public FragmentTransaction Remove(Fragment fragment) => this.Op("remove", 0, fragment, null);

        public FragmentTransaction Hide(Fragment fragment) => this.Op("hide", 0, fragment, null);

        public FragmentTransaction Show(Fragment fragment) => this.Op("show", 0, fragment, null);

        public FragmentTransaction Detach(Fragment fragment) => this.Op("detach", 0, fragment, null);

        public FragmentTransaction Attach(Fragment fragment) => this.Op("attach", 0, fragment, null);

        public FragmentTransaction SetPrimaryNavigationFragment(Fragment fragment) => this.Op("primary", 0, fragment, null);

        /// <summary>
        /// Ignored in this stub; AndroidX caps the fragment's lifecycle at the given state.
        /// </summary>
        public FragmentTransaction SetMaxLifecycle(Fragment fragment, AndroidX.Lifecycle.Lifecycle.State state) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            this.AddedToBackStack = true;
            this.BackStackName = name;
            return this;
        }

        /// <summary>
        /// This setter and the animation and transition setters below change nothing in this stub;
        /// in AndroidX they allow operations to be reordered or set how the fragments animate.
        /// </summary>
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public FragmentTransaction SetTransition(int transit) => this;

        public FragmentTransaction RunOnCommit(Action action) => this.Op("run", 0, null, null).Also(() => this.runOnCommit.Add(action));

        private readonly List<Action> runOnCommit = new List<Action>();

        private FragmentTransaction Also(Action action)
        {
            action();
            return this;
        }

        internal IEnumerable<Action> CommitActions => this.runOnCommit;

        /// <summary>Runs with the next turn of the UI queue, as on Android.</summary>
        public int Commit()
        {
            this.manager.Enqueue(this);
            // Returns 0 whether or not AddToBackStack was called; AndroidX returns the back-stack
            // entry's id, or a negative number when the transaction is not on the back stack.
            return 0;
        }

        public int CommitAllowingStateLoss() => this.Commit();

        public void CommitNow() => this.manager.Execute(this);

        public void CommitNowAllowingStateLoss() => this.CommitNow();
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly List<Fragment> added = new List<Fragment>();

        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();

        private readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();

        private readonly Dictionary<string, Bundle> results = new Dictionary<string, Bundle>();

        private readonly Dictionary<string, (ILifecycleOwner Owner, IFragmentResultListener Listener)> resultListeners = new Dictionary<string, (ILifecycleOwner, IFragmentResultListener)>();

        private OnBackPressedCallback backCallback;

        internal FragmentManager(FragmentActivity activity)
        {
            this.HostActivity = activity;
        }

        internal FragmentManager(Fragment fragment)
        {
            this.HostFragment = fragment;
        }

        internal FragmentActivity HostActivity { get; }

        internal Fragment HostFragment { get; }

        private FragmentActivity Activity => this.HostActivity ?? this.HostFragment.Activity;

        private int HostState => this.HostActivity?.FragmentHostState ?? (this.HostFragment.IsDetached ? FragmentState.Created : this.HostFragment.State);

        public IList<Fragment> Fragments => this.added.Where(f => !f.IsRemoving).ToList();

        public Fragment PrimaryNavigationFragment { get; private set; }

        /// <summary>In a NavHostFragment the navigator's entries count too: one per fragment destination above the first, as its FragmentNavigator keeps them.</summary>
        public int BackStackEntryCount => this.backStack.Count + ((this.HostFragment as AndroidX.Navigation.Fragment.NavHostFragment)?.NavController?.FragmentBackStackEntryCount ?? 0);

        public bool IsDestroyed => this.HostState == FragmentState.Destroyed;

        /// <summary>
        /// Always false here; AndroidX's manager reports true after its host saves state, and
        /// Commit then throws where CommitAllowingStateLoss does not.
        /// </summary>
        public bool IsStateSaved => false;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => this.added.LastOrDefault(f => f.Id == id && !f.IsRemoving && !f.IsDetached);

        public Fragment FindFragmentByTag(string tag) => this.added.LastOrDefault(f => f.Tag == tag && !f.IsRemoving);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (this.pending.Count > 0)
            {
                var transaction = this.pending[0];
                this.pending.RemoveAt(0);
                this.Execute(transaction);
                any = true;
            }
            return any;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            this.pending.Add(transaction);
            Device.Current.Loop.Enqueue(() =>
            {
                if (this.pending.Remove(transaction))
                {
                    this.Execute(transaction);
                }
            });
        }

        internal void Execute(FragmentTransaction transaction)
        {
            foreach (var (op, containerId, fragment, tag) in transaction.Operations)
            {
                switch (op)
                {
                    case "add":
                        this.AddFragment(fragment, containerId, tag);
                        break;
                    case "replace":
                        foreach (var existing in this.added.Where(f => f.Id == containerId && !f.IsRemoving).ToList())
                        {
                            this.RemoveFragment(existing, transaction.AddedToBackStack);
                        }
                        this.AddFragment(fragment, containerId, tag);
                        break;
                    case "remove":
                        this.RemoveFragment(fragment, transaction.AddedToBackStack);
                        break;
                    case "hide":
                        this.SetHidden(fragment, true);
                        break;
                    case "show":
                        this.SetHidden(fragment, false);
                        break;
                    case "detach":
                        fragment.IsDetached = true;
                        this.MoveTo(fragment, Math.Min(fragment.State, FragmentState.Created));
                        break;
                    case "attach":
                        fragment.IsDetached = false;
                        this.MoveTo(fragment, this.HostState);
                        break;
                    case "primary":
                        this.PrimaryNavigationFragment = fragment;
                        break;
                }
            }
            if (transaction.AddedToBackStack)
            {
                this.backStack.Add(transaction);
                this.UpdateBackCallback();
            }
            foreach (var action in transaction.CommitActions)
            {
                action();
            }
        }

        private void AddFragment(Fragment fragment, int containerId, string tag)
        {
            fragment.ParentFragmentManager = this;
            fragment.Activity = this.Activity;
            fragment.Id = containerId != 0 ? containerId : fragment.Id;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.IsRemoving = false;
            fragment.IsDetached = false;
            this.added.Remove(fragment);
            this.added.Add(fragment);
            this.MoveTo(fragment, this.HostState);
        }

        /// <summary>A fragment removed by a back-stack transaction keeps its instance (view destroyed) for the way back.</summary>
        private void RemoveFragment(Fragment fragment, bool keepForBackStack)
        {
            if (keepForBackStack)
            {
                fragment.IsDetached = true;
                this.MoveTo(fragment, Math.Min(fragment.State, FragmentState.Created));
                return;
            }
            fragment.IsRemoving = true;
            this.MoveTo(fragment, FragmentState.Destroyed);
            this.added.Remove(fragment);
            if (this.PrimaryNavigationFragment == fragment)
            {
                this.PrimaryNavigationFragment = null;
            }
        }

        private void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
            {
                return;
            }
            fragment.IsHidden = hidden;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
            fragment.OnHiddenChanged(hidden);
        }

        /// <summary>Adds a fragment named in a layout into its container view at once.</summary>
        internal void AddFromLayout(FragmentContainerView container, Fragment fragment)
        {
            fragment.Id = container.Id;
            fragment.ContainerView = container;
            this.AddFragment(fragment, container.Id, null);
        }

        public void PopBackStack() => Device.Current.Loop.Enqueue(() => this.PopBackStackImmediate());

        public void PopBackStack(string name, int flags) => Device.Current.Loop.Enqueue(() => this.PopBackStackImmediate(name, flags));

        public bool PopBackStackImmediate()
        {
            if (this.backStack.Count == 0)
            {
                return false;
            }
            var transaction = this.backStack[this.backStack.Count - 1];
            this.backStack.RemoveAt(this.backStack.Count - 1);
            this.Reverse(transaction);
            this.UpdateBackCallback();
            return true;
        }

        public bool PopBackStackImmediate(string name, int flags)
        {
            // A null name is matched like any other name, against entries added with a null name;
            // AndroidX treats a null name as the top entry, popping just that one, or the whole
            // stack with the inclusive flag.
            var index = this.backStack.FindLastIndex(t => t.BackStackName == name);
            if (index < 0)
            {
                return false;
            }
            var keep = (flags & PopBackStackInclusive) != 0 ? index : index + 1;
            while (this.backStack.Count > keep)
            {
                this.PopBackStackImmediate();
            }
            return true;
        }

        private void Reverse(FragmentTransaction transaction)
        {
            foreach (var (op, containerId, fragment, _) in Enumerable.Reverse(transaction.Operations))
            {
                switch (op)
                {
                    case "add":
                        this.RemoveFragment(fragment, false);
                        break;
                    case "replace":
                        this.RemoveFragment(fragment, false);
                        foreach (var previous in this.added.Where(f => f.Id == containerId && f.IsDetached).ToList())
                        {
                            previous.IsDetached = false;
                            this.MoveTo(previous, this.HostState);
                        }
                        break;
                    case "remove":
                        fragment.IsDetached = false;
                        this.MoveTo(fragment, this.HostState);
                        break;
                    case "hide":
                        this.SetHidden(fragment, false);
                        break;
                    case "show":
                        this.SetHidden(fragment, true);
                        break;
                }
            }
        }

        private void UpdateBackCallback()
        {
            if (this.backCallback == null && this.Activity != null)
            {
                this.backCallback = new BackStackCallback(this);
                this.Activity.OnBackPressedDispatcher.AddCallback(this.backCallback);
            }
            if (this.backCallback != null)
            {
                this.backCallback.Enabled = this.backStack.Count > 0;
            }
        }

        private sealed class BackStackCallback : OnBackPressedCallback
        {
            private readonly FragmentManager manager;

            public BackStackCallback(FragmentManager manager) : base(false)
            {
                this.manager = manager;
            }

            public override void HandleOnBackPressed() => this.manager.PopBackStackImmediate();
        }

        /// <summary>The host moved: every fragment follows, up to the host's state.</summary>
        internal void HostStateChanged()
        {
            var target = this.HostState;
            var fragments = target < FragmentState.Started ? Enumerable.Reverse(this.added).ToList() : this.added.ToList();
            foreach (var fragment in fragments)
            {
                this.MoveTo(fragment, fragment.IsDetached ? Math.Min(target, FragmentState.Created) : target);
            }
            if (target == FragmentState.Destroyed)
            {
                this.added.Clear();
            }
        }

        internal void MoveTo(Fragment fragment, int target)
        {
            if (fragment.IsDetached || fragment.IsRemoving)
            {
                target = Math.Min(target, fragment.IsRemoving ? FragmentState.Destroyed : FragmentState.Created);
            }
            while (fragment.State < target && fragment.State != FragmentState.Destroyed)
            {
                switch (fragment.State)
                {
                    case FragmentState.Initializing:
                        fragment.OnAttach(this.Activity);
                        fragment.State = FragmentState.Created;
                        fragment.OnCreate(null);
                        fragment.ChildFragmentManager.HostStateChanged();
                        break;
                    case FragmentState.Created:
                        var container = this.FindContainer(fragment);
                        if (fragment.Id != 0 && container == null && fragment is not DialogFragment)
                        {
                            return;
                        }
                        fragment.State = FragmentState.ViewCreated;
                        fragment.CreateView(container);
                        fragment.ChildFragmentManager.HostStateChanged();
                        break;
                    case FragmentState.ViewCreated:
                        fragment.State = FragmentState.Started;
                        fragment.OnStart();
                        fragment.Started();
                        fragment.ChildFragmentManager.HostStateChanged();
                        this.Activity?.SupportFragmentManager.DeliverPendingResults();
                        break;
                    case FragmentState.Started:
                        fragment.State = FragmentState.Resumed;
                        fragment.OnResume();
                        fragment.ChildFragmentManager.HostStateChanged();
                        break;
                }
            }
            while (fragment.State > target && fragment.State > FragmentState.Initializing)
            {
                switch (fragment.State)
                {
                    case FragmentState.Resumed:
                        fragment.State = FragmentState.Started;
                        fragment.ChildFragmentManager.HostStateChanged();
                        fragment.OnPause();
                        break;
                    case FragmentState.Started:
                        fragment.State = FragmentState.ViewCreated;
                        fragment.ChildFragmentManager.HostStateChanged();
                        fragment.OnStop();
                        fragment.Stopped();
                        break;
                    case FragmentState.ViewCreated:
                        fragment.State = FragmentState.Created;
                        fragment.ChildFragmentManager.HostStateChanged();
                        fragment.DestroyView();
                        break;
                    case FragmentState.Created:
                        fragment.State = FragmentState.Destroyed;
                        fragment.ChildFragmentManager.HostStateChanged();
                        fragment.OnDestroy();
                        fragment.ViewModelStore.Clear();
                        fragment.OnDetach();
                        break;
                }
            }
        }

        private ViewGroup FindContainer(Fragment fragment)
        {
            if (fragment.Id == 0)
            {
                return null;
            }
            if (fragment.ContainerView != null)
            {
                return fragment.ContainerView;
            }
            var root = this.HostFragment != null ? this.HostFragment.View : (this.HostActivity as IWindowContent)?.ContentView;
            return root?.FindViewById(fragment.Id) as ViewGroup;
        }

        public void SetFragmentResult(string requestKey, Bundle result)
        {
            this.results[requestKey] = result;
            this.DeliverPendingResults();
        }

        public void SetFragmentResultListener(string requestKey, ILifecycleOwner lifecycleOwner, IFragmentResultListener listener)
        {
            this.resultListeners[requestKey] = (lifecycleOwner, listener);
            this.DeliverPendingResults();
        }

        public void ClearFragmentResultListener(string requestKey) => this.resultListeners.Remove(requestKey);

        public void ClearFragmentResult(string requestKey) => this.results.Remove(requestKey);

        /// <summary>A result goes to its listener once the listener's owner is started.</summary>
        internal void DeliverPendingResults()
        {
            foreach (var key in this.results.Keys.ToList())
            {
                if (this.resultListeners.TryGetValue(key, out var entry) && entry.Owner.Lifecycle.CurrentState.IsAtLeast(AndroidX.Lifecycle.Lifecycle.State.Started))
                {
                    var result = this.results[key];
                    this.results.Remove(key);
                    entry.Listener.OnFragmentResult(key, result);
                }
            }
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        private bool dismissed;

        public DialogFragment()
        {
        }

        public DialogFragment(int contentLayoutId) : base(contentLayoutId)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public bool ShowsDialog { get; set; } = true;

        public int Theme { get; private set; }

        /// <summary>Who hears that the dialog went away without being asked to (the navigation controller).</summary>
        internal Action Dismissed { get; set; }

        /// <summary>
        /// Only the theme is kept and the style is ignored; AndroidX uses the style to drop the
        /// title or frame or to block input, and picks a default theme for some styles when theme
        /// is 0.
        /// </summary>
        public void SetStyle(int style, int theme) => this.Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(this.RequireContext(), this.Theme);

        public void Show(FragmentManager manager, string tag)
        {
            this.dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void ShowNow(FragmentManager manager, string tag)
        {
            this.dismissed = false;
            manager.BeginTransaction().Add(this, tag).CommitNow();
        }

        public virtual void Dismiss() => this.DismissInternal(false);

        public virtual void DismissAllowingStateLoss() => this.DismissInternal(false);

        public virtual void DismissNow() => this.DismissInternal(true);

        private void DismissInternal(bool now)
        {
            if (this.dismissed)
            {
                return;
            }
            this.dismissed = true;
            this.Dialog?.Dismiss();
            if (this.ParentFragmentManager != null)
            {
                var transaction = this.ParentFragmentManager.BeginTransaction().Remove(this);
                if (now)
                {
                    transaction.CommitNow();
                }
                else
                {
                    transaction.Commit();
                }
            }
            this.Dismissed?.Invoke();
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!this.dismissed && this.State >= FragmentState.Created)
            {
                this.DismissInternal(false);
            }
        }

        internal override void CreateView(ViewGroup container)
        {
            if (!this.ShowsDialog)
            {
                base.CreateView(container);
                return;
            }
            this.Dialog = this.OnCreateDialog(null);
            this.Dialog.SetCancelable(this.Cancelable);
            this.Dialog.SetOnCancelListener(this);
            this.Dialog.SetOnDismissListener(this);
            var view = this.OnCreateView(this.LayoutInflater, null, null);
            if (view != null)
            {
                this.View = view;
                this.Dialog.SetContentView(view);
                this.OnViewCreated(view, null);
            }
        }

        internal override void Started()
        {
            this.Dialog?.Show();
        }

        internal override void Stopped()
        {
            if (this.Dialog != null && this.Dialog.IsShowing)
            {
                Device.Current.HideWindow(this.Dialog);
            }
        }

        internal override void DestroyView()
        {
            this.OnDestroyView();
            if (this.Dialog != null)
            {
                this.dismissed = true;
                Device.Current.HideWindow(this.Dialog);
                this.Dialog = null;
            }
            this.View = null;
        }
    }

    public class AppCompatDialogFragment : DialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState) => new AndroidX.AppCompat.App.AppCompatDialog(this.RequireContext(), this.Theme);
    }
}
