// Stand-in for AndroidX.Navigation: a NavController reads the app's navigation XML (destinations,
// actions, global actions, popUpTo, start destination) and moves between destinations by fragment
// transactions in its NavHostFragment (fragments), by showing dialog fragments (dialogs), or by
// starting activities; an action not reachable from the current destination throws
// IllegalArgumentException, as on Android.
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidX.Activity;
using AndroidX.Fragment.App;

namespace AndroidX.Navigation
{
    public class NavDestination : Java.Lang.Object
    {
        internal NavDestination(int id, string navigatorName, string className, string label, NavGraph parent)
        {
            this.Id = id;
            this.NavigatorName = navigatorName;
            this.ClassName = className;
            this.Label = label;
            this.Parent = parent;
        }

        public int Id { get; }

        public string NavigatorName { get; }

        public string ClassName { get; }

        public string Label { get; }

        public NavGraph Parent { get; }

        internal Dictionary<int, NavAction> Actions { get; } = new Dictionary<int, NavAction>();

        internal Bundle DefaultArguments { get; } = new Bundle();

        public override string ToString() => Android.Content.Res.Resources.NameOf(this.Id) + " (" + this.ClassName + ")";
    }

    internal sealed class NavAction
    {
        public int Id { get; set; }

        public int DestinationId { get; set; }

        public int PopUpTo { get; set; }

        public bool PopUpToInclusive { get; set; }

        public bool LaunchSingleTop { get; set; }
    }

    public class NavGraph : NavDestination
    {
        internal NavGraph(int id, NavGraph parent) : base(id, "navigation", null, null, parent)
        {
        }

        public int StartDestinationId { get; internal set; }

        internal Dictionary<int, NavDestination> Nodes { get; } = new Dictionary<int, NavDestination>();

        internal NavDestination Find(int id)
        {
            if (this.Nodes.TryGetValue(id, out var node))
            {
                return node;
            }
            foreach (var graph in this.Nodes.Values.OfType<NavGraph>())
            {
                var found = graph.Find(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal static NavGraph Parse(int graphResId, Resources resources)
        {
            return ParseGraph(XDocument.Parse(resources.GetXml(graphResId)).Root, null, resources, graphResId);
        }

        private static int Reference(XElement element, string name)
        {
            var value = Android.Views.LayoutAttributes.Read(element, name);
            return value == null ? 0 : Resources.IdOf("id", value.Substring(value.IndexOf('/') + 1));
        }

        private static NavGraph ParseGraph(XElement element, NavGraph parent, Resources resources, int fallbackId)
        {
            var id = Reference(element, "id");
            var graph = new NavGraph(id != 0 ? id : fallbackId, parent) { StartDestinationId = Reference(element, "startDestination") };
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "action":
                        var action = ParseAction(child);
                        graph.Actions[action.Id] = action;
                        break;
                    case "navigation":
                        var nested = ParseGraph(child, graph, resources, 0);
                        graph.Nodes[nested.Id] = nested;
                        break;
                    case "include":
                        var included = Android.Views.LayoutAttributes.Read(child, "graph");
                        var includedGraph = ParseGraph(XDocument.Parse(resources.GetXml(Resources.IdOf("navigation", included.Substring(included.IndexOf('/') + 1)))).Root, graph, resources, 0);
                        graph.Nodes[includedGraph.Id] = includedGraph;
                        break;
                    case "fragment":
                    case "dialog":
                    case "activity":
                        var destination = new NavDestination(Reference(child, "id"), child.Name.LocalName, Android.Views.LayoutAttributes.Read(child, "name"), Android.Views.LayoutAttributes.Read(child, "label"), graph);
                        foreach (var destinationChild in child.Elements())
                        {
                            if (destinationChild.Name.LocalName == "action")
                            {
                                var destinationAction = ParseAction(destinationChild);
                                destination.Actions[destinationAction.Id] = destinationAction;
                            }
                            else if (destinationChild.Name.LocalName == "argument" && Android.Views.LayoutAttributes.Read(destinationChild, "defaultValue") is string defaultValue)
                            {
                                destination.DefaultArguments.PutString(Android.Views.LayoutAttributes.Read(destinationChild, "name"), defaultValue);
                            }
                        }
                        graph.Nodes[destination.Id] = destination;
                        break;
                }
            }
            return graph;
        }

        private static NavAction ParseAction(XElement element) => new NavAction
        {
            Id = Reference(element, "id"),
            DestinationId = Reference(element, "destination"),
            PopUpTo = Reference(element, "popUpTo"),
            PopUpToInclusive = Android.Views.LayoutAttributes.Read(element, "popUpToInclusive") == "true",
            LaunchSingleTop = Android.Views.LayoutAttributes.Read(element, "launchSingleTop") == "true"
        };
    }

    public class NavBackStackEntry : Java.Lang.Object
    {
        internal NavBackStackEntry(NavDestination destination, Bundle arguments)
        {
            this.Destination = destination;
            this.Arguments = arguments;
        }

        public NavDestination Destination { get; }

        public Bundle Arguments { get; }

        public AndroidX.Lifecycle.SavedStateHandle SavedStateHandle { get; } = new AndroidX.Lifecycle.SavedStateHandle();

        internal AndroidX.Fragment.App.Fragment Fragment { get; set; }
    }

    /// <summary>
    /// NavOptions carries nothing in this stub, unlike AndroidX, where it holds popUpTo,
    /// launchSingleTop and transition settings for a single navigate call.
    /// </summary>
    public class NavOptions : Java.Lang.Object
    {
    }

    public class NavController : Java.Lang.Object
    {
        private readonly List<NavBackStackEntry> backStack = new List<NavBackStackEntry>();

        private readonly AndroidX.Navigation.Fragment.NavHostFragment host;

        private readonly List<IOnDestinationChangedListener> listeners = new List<IOnDestinationChangedListener>();

        private int nextTag;

        internal NavController(AndroidX.Navigation.Fragment.NavHostFragment host)
        {
            this.host = host;
        }

        public interface IOnDestinationChangedListener : Android.Runtime.IJavaObject
        {
            void OnDestinationChanged(NavController controller, NavDestination destination, Bundle arguments);
        }

        public NavGraph Graph { get; private set; }

        public NavDestination CurrentDestination => this.backStack.LastOrDefault()?.Destination;

        public NavBackStackEntry CurrentBackStackEntry => this.backStack.LastOrDefault();

        public NavBackStackEntry PreviousBackStackEntry => this.backStack.Count > 1 ? this.backStack[this.backStack.Count - 2] : null;

        /// <summary>The destinations on the back stack, bottom first.</summary>
        public IReadOnlyList<NavBackStackEntry> BackStack => this.backStack;

        internal OnBackPressedCallback BackCallback { get; set; }

        internal int FragmentBackStackEntryCount => Math.Max(0, this.backStack.Count(e => e.Destination.NavigatorName == "fragment") - 1);

        public void AddOnDestinationChangedListener(IOnDestinationChangedListener listener) => this.listeners.Add(listener);

        public void RemoveOnDestinationChangedListener(IOnDestinationChangedListener listener) => this.listeners.Remove(listener);

        public void SetGraph(int graphResId) => this.SetGraph(graphResId, null);

        public void SetGraph(int graphResId, Bundle startDestinationArgs)
        {
            this.Graph = NavGraph.Parse(graphResId, this.host.Resources);
            var start = this.Graph.Find(this.Graph.StartDestinationId) ?? throw new Java.Lang.IllegalArgumentException("No start destination in navigation graph " + Resources.NameOf(graphResId));
            this.Push(start, startDestinationArgs);
        }

        public void Navigate(int resId) => this.Navigate(resId, null);

        public void Navigate(int resId, Bundle args) => this.Navigate(resId, args, null);

        /// <summary>
        /// navOptions is ignored in this stub. Only the popUpTo, popUpToInclusive and
        /// launchSingleTop read from the action's XML take effect. AndroidX also applies the
        /// options passed here.
        /// </summary>
        public void Navigate(int resId, Bundle args, NavOptions navOptions)
        {
            var current = this.CurrentDestination;
            var action = this.FindAction(current, resId);
            NavDestination destination;
            if (action != null)
            {
                destination = this.Graph.Find(action.DestinationId);
            }
            else
            {
                destination = this.Graph.Find(resId);
            }
            if (destination == null || destination is NavGraph && action == null && destination == this.Graph)
            {
                throw new Java.Lang.IllegalArgumentException("Navigation action/destination " + Resources.NameOf(resId) + " cannot be found from the current destination " + current);
            }
            if (destination is NavGraph graph)
            {
                destination = graph.Find(graph.StartDestinationId);
            }
            if (action != null && action.PopUpTo != 0)
            {
                this.PopUpTo(action.PopUpTo, action.PopUpToInclusive);
            }
            if (action != null && action.LaunchSingleTop && this.CurrentDestination?.Id == destination.Id)
            {
                return;
            }
            var arguments = new Bundle(destination.DefaultArguments);
            if (args != null)
            {
                arguments.PutAll(args);
            }
            this.Push(destination, arguments);
        }

        private NavAction FindAction(NavDestination destination, int actionId)
        {
            if (destination != null && destination.Actions.TryGetValue(actionId, out var action))
            {
                return action;
            }
            for (var graph = destination?.Parent ?? this.Graph; graph != null; graph = graph.Parent)
            {
                if (graph.Actions.TryGetValue(actionId, out action))
                {
                    return action;
                }
            }
            return null;
        }

        public bool NavigateUp() => this.backStack.Count > 1 && this.PopBackStack();

        public bool PopBackStack()
        {
            if (this.backStack.Count <= 1)
            {
                if (this.backStack.Count == 1 && this.CurrentDestination.NavigatorName == "dialog")
                {
                    return false;
                }
                return false;
            }
            this.PopTop();
            this.Changed();
            return true;
        }

        public bool PopBackStack(int destinationId, bool inclusive)
        {
            var index = this.backStack.FindLastIndex(e => e.Destination.Id == destinationId || IsInGraph(e.Destination, destinationId));
            if (index < 0)
            {
                return false;
            }
            var keep = inclusive ? index : index + 1;
            if (keep >= this.backStack.Count)
            {
                return false;
            }
            this.PopAbove(keep);
            this.Changed();
            return true;
        }

        private static bool IsInGraph(NavDestination destination, int graphId)
        {
            for (var graph = destination.Parent; graph != null; graph = graph.Parent)
            {
                if (graph.Id == graphId)
                {
                    return graph.Parent == null ? false : true;
                }
            }
            return false;
        }

        /// <summary>popUpTo: the root graph's id clears the whole stack.</summary>
        private void PopUpTo(int destinationId, bool inclusive)
        {
            if (destinationId == this.Graph.Id)
            {
                this.PopAbove(0);
                return;
            }
            var index = this.backStack.FindLastIndex(e => e.Destination.Id == destinationId);
            if (index < 0)
            {
                return;
            }
            this.PopAbove(inclusive ? index : index + 1);
        }

        /// <summary>
        /// Pops the entries above the first keep ones as one operation: the fragment left on top is shown
        /// again (when the popped top one was shown); the ones between are removed without being shown.
        /// </summary>
        private void PopAbove(int keep)
        {
            var top = this.backStack.LastOrDefault(e => e.Destination.NavigatorName == "fragment")?.Fragment;
            var shown = top != null && top.IsAdded && !top.IsDetached;
            while (this.backStack.Count > keep)
            {
                this.PopTop(false);
            }
            var below = this.backStack.LastOrDefault(e => e.Destination.NavigatorName == "fragment")?.Fragment;
            if (shown && below != null && below != top)
            {
                this.host.ChildFragmentManager.BeginTransaction().Attach(below).SetPrimaryNavigationFragment(below).Commit();
            }
        }

        private void Push(NavDestination destination, Bundle arguments)
        {
            var entry = new NavBackStackEntry(destination, arguments);
            var manager = this.host.ChildFragmentManager;
            switch (destination.NavigatorName)
            {
                case "fragment":
                    var fragment = FragmentFactory.Instantiate(destination.ClassName);
                    fragment.Arguments = arguments;
                    entry.Fragment = fragment;
                    var transaction = manager.BeginTransaction();
                    var below = this.backStack.LastOrDefault(e => e.Destination.NavigatorName == "fragment")?.Fragment;
                    if (below != null && below.IsAdded && !below.IsDetached)
                    {
                        transaction.Detach(below);
                    }
                    transaction.Add(this.host.ContainerId, fragment, "nav-" + this.nextTag++).SetPrimaryNavigationFragment(fragment).Commit();
                    break;
                case "dialog":
                    var dialog = (DialogFragment)FragmentFactory.Instantiate(destination.ClassName);
                    dialog.Arguments = arguments;
                    entry.Fragment = dialog;
                    dialog.Dismissed = () => this.DialogDismissed(entry);
                    dialog.Show(manager, "nav-" + this.nextTag++);
                    break;
                case "activity":
                    var type = FragmentFactory.FindType(destination.ClassName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(destination.ClassName, false, true)).FirstOrDefault(t => t != null);
                    var intent = new Intent(this.host.RequireActivity(), type);
                    intent.Extras.PutAll(arguments ?? new Bundle());
                    this.host.RequireActivity().StartActivity(intent);
                    return;
            }
            this.backStack.Add(entry);
            this.Changed();
        }

        private void PopTop(bool showBelow = true)
        {
            var entry = this.backStack[this.backStack.Count - 1];
            this.backStack.RemoveAt(this.backStack.Count - 1);
            var manager = this.host.ChildFragmentManager;
            if (entry.Fragment is DialogFragment dialog && entry.Destination.NavigatorName == "dialog")
            {
                dialog.Dismissed = null;
                dialog.Dismiss();
                return;
            }
            if (entry.Fragment != null)
            {
                var transaction = manager.BeginTransaction().Remove(entry.Fragment);
                var below = this.backStack.LastOrDefault(e => e.Destination.NavigatorName == "fragment")?.Fragment;
                if (showBelow && below != null && entry.Fragment.IsAdded && !entry.Fragment.IsDetached)
                {
                    transaction.Attach(below).SetPrimaryNavigationFragment(below);
                }
                transaction.Commit();
            }
        }

        /// <summary>A dialog destination closed by itself (dismissed, cancelled) leaves the back stack.</summary>
        private void DialogDismissed(NavBackStackEntry entry)
        {
            var index = this.backStack.IndexOf(entry);
            if (index < 0)
            {
                return;
            }
            while (this.backStack.Count > index + 1)
            {
                this.PopTop();
            }
            this.backStack.RemoveAt(index);
            this.Changed();
        }

        private void Changed()
        {
            if (this.BackCallback != null)
            {
                this.BackCallback.Enabled = this.backStack.Count > 1;
            }
            var entry = this.CurrentBackStackEntry;
            if (entry != null)
            {
                foreach (var listener in this.listeners.ToList())
                {
                    listener.OnDestinationChanged(this, entry.Destination, entry.Arguments);
                }
            }
        }
    }

    public static class Navigation
    {
        /// <summary>The key of the view tag that holds a NavController.</summary>
        internal const int ViewNavControllerTag = 0x7fff0001;

        public static NavController FindNavController(Android.App.Activity activity, int viewId)
        {
            var view = activity.FindViewById(viewId) ?? throw new Java.Lang.IllegalArgumentException("ID does not reference a View inside this Activity " + activity);
            return FindNavController(view);
        }

        public static NavController FindNavController(View view)
        {
            for (var current = view; current != null; current = current.Parent as View)
            {
                if (current.GetTag(ViewNavControllerTag) is NavController controller)
                {
                    return controller;
                }
            }
            throw new Java.Lang.IllegalStateException("View " + view + " does not have a NavController set");
        }

        public static void SetViewNavController(View view, NavController controller) => view.SetTag(ViewNavControllerTag, controller);
    }
}

namespace AndroidX.Navigation.Fragment
{
    using AndroidX.Fragment.App;

    /// <summary>Hosts a NavController: its graph comes from the layout (app:navGraph); it shows the destinations' fragments in its own view.</summary>
    public class NavHostFragment : AndroidX.Fragment.App.Fragment
    {
        internal const string GraphArgument = "android-support-nav:fragment:graphId";
        internal const string DefaultNavHostArgument = "android-support-nav:fragment:defaultHost";

        private NavController navController;

        public NavController NavController => this.navController;

        internal int ContainerId => this.Id != 0 ? this.Id : Android.Resource.Id.Content;

        public static NavController FindNavController(AndroidX.Fragment.App.Fragment fragment)
        {
            for (var current = fragment; current != null; current = current.ParentFragment)
            {
                if (current is NavHostFragment host)
                {
                    return host.NavController;
                }
                if (current.ParentFragmentManager?.PrimaryNavigationFragment is NavHostFragment primary)
                {
                    return primary.NavController;
                }
            }
            var view = fragment.View ?? (fragment as DialogFragment)?.Dialog?.Window?.DecorView;
            if (view != null)
            {
                return Navigation.FindNavController(view);
            }
            throw new Java.Lang.IllegalStateException("Fragment " + fragment + " does not have a NavController set");
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.navController = new NavController(this);
            if (this.Arguments?.GetBoolean(DefaultNavHostArgument) == true)
            {
                var callback = new NavigateBackCallback(this.navController);
                this.navController.BackCallback = callback;
                this.RequireActivity().OnBackPressedDispatcher.AddCallback(this, callback);
            }
            var graph = this.Arguments?.GetInt(GraphArgument) ?? 0;
            if (graph != 0)
            {
                this.navController.SetGraph(graph);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = new FragmentContainerView(inflater.Context) { Id = this.ContainerId };
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Navigation.SetViewNavController(view, this.navController);
            if (view.Parent is View parent && parent.Id == this.Id)
            {
                Navigation.SetViewNavController(parent, this.navController);
            }
        }

        private sealed class NavigateBackCallback : OnBackPressedCallback
        {
            private readonly NavController controller;

            public NavigateBackCallback(NavController controller) : base(false)
            {
                this.controller = controller;
            }

            public override void HandleOnBackPressed() => this.controller.PopBackStack();
        }
    }
}
