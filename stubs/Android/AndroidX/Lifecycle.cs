// Stand-in for AndroidX.Lifecycle: lifecycles, view models kept per owner (fragment or activity)
// and the saved-state handle a view model is created with.
namespace AndroidX.Lifecycle
{
    public abstract class Lifecycle : Java.Lang.Object
    {
        public abstract State CurrentState { get; }

        public sealed class State : Java.Lang.Object
        {
            private State(int order, string name)
            {
                this.Order = order;
                this.Name = name;
            }

            public int Order { get; }

            public string Name { get; }

            public static State Destroyed { get; } = new State(0, "DESTROYED");

            public static State Initialized { get; } = new State(1, "INITIALIZED");

            public static State Created { get; } = new State(2, "CREATED");

            public static State Started { get; } = new State(3, "STARTED");

            public static State Resumed { get; } = new State(4, "RESUMED");

            public bool IsAtLeast(State state) => this.Order >= state.Order;

            public override string ToString() => this.Name;
        }
    }

    /// <summary>A lifecycle read from its owner.</summary>
    public sealed class OwnerLifecycle : Lifecycle
    {
        private readonly Func<State> state;

        public OwnerLifecycle(Func<State> state)
        {
            this.state = state;
        }

        public override State CurrentState => this.state();
    }

    public interface ILifecycleOwner : Android.Runtime.IJavaObject
    {
        Lifecycle Lifecycle { get; }
    }

    public class ViewModel : Java.Lang.Object
    {
        protected internal virtual void OnCleared()
        {
        }
    }

    public sealed class ViewModelStore : Java.Lang.Object
    {
        private readonly Dictionary<Type, ViewModel> viewModels = new Dictionary<Type, ViewModel>();

        internal ViewModel Get(Type type) => this.viewModels.TryGetValue(type, out var viewModel) ? viewModel : null;

        internal void Put(Type type, ViewModel viewModel) => this.viewModels[type] = viewModel;

        public void Clear()
        {
            foreach (var viewModel in this.viewModels.Values)
            {
                viewModel.OnCleared();
            }
            this.viewModels.Clear();
        }
    }

    public interface IViewModelStoreOwner : Android.Runtime.IJavaObject
    {
        ViewModelStore ViewModelStore { get; }
    }

    /// <summary>
    /// Gives the owner's view model of a class, creating it on first use; a constructor taking a
    /// SavedStateHandle gets one filled with the owner's arguments.
    /// </summary>
    public class ViewModelProvider : Java.Lang.Object
    {
        private readonly IViewModelStoreOwner owner;

        public ViewModelProvider(IViewModelStoreOwner owner)
        {
            this.owner = owner;
        }

        public Java.Lang.Object Get(Java.Lang.Class modelClass)
        {
            var store = this.owner.ViewModelStore;
            var viewModel = store.Get(modelClass.Type);
            if (viewModel == null)
            {
                var withHandle = modelClass.Type.GetConstructor(new[] { typeof(SavedStateHandle) });
                // Only a fragment's arguments fill the handle here, so an activity owner gets an
                // empty one, whereas AndroidX's default factory for an activity fills it from the
                // intent's extras. The stub also never puts previously saved state into the
                // handle, unlike AndroidX, which restores it when the owner is recreated after the
                // process was killed.
                viewModel = withHandle != null
                    ? (ViewModel)withHandle.Invoke(new object[] { new SavedStateHandle((this.owner as AndroidX.Fragment.App.Fragment)?.Arguments) })
                    : (ViewModel)Activator.CreateInstance(modelClass.Type);
                store.Put(modelClass.Type, viewModel);
            }
            return viewModel;
        }
    }

    public sealed class SavedStateHandle : Java.Lang.Object
    {
        private readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();

        public SavedStateHandle()
        {
        }

        public SavedStateHandle(Android.OS.Bundle initial)
        {
            if (initial != null)
            {
                foreach (var key in initial.KeySet())
                {
                    this.values[key] = initial.Get(key);
                }
            }
        }

        public bool Contains(string key) => this.values.ContainsKey(key);

        public Java.Lang.Object Get(string key) => this.values.TryGetValue(key, out var value) ? value : null;

        public void Set(string key, Java.Lang.Object value) => this.values[key] = value;

        public Java.Lang.Object Remove(string key)
        {
            var value = this.Get(key);
            this.values.Remove(key);
            return value;
        }

        public ICollection<string> Keys() => this.values.Keys.ToList();
    }
}
