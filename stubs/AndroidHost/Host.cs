// The start (stand-in for the device): creates the brand's MainApplication and runs it, launches its
// launcher activity, pumps the UI queue, shows the screen as text and performs what a user does
// (tap, long tap, type, pick a list item, a menu item, back). Used by Program and by the tests.
using System.Reflection;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public sealed class Host
    {
        public static readonly IReadOnlyDictionary<string, Type> Brands = new Dictionary<string, Type>
        {
            { "001", typeof(PrileFen.App.Android.ObriRo.MainApplication) },
            { "002", typeof(PrileFen.App.Android.FilmfriendGermany.MainApplication) }
        };

        private readonly ScreenPrinter printer = new ScreenPrinter();

        private string brand;

        /// <summary>A new device (empty storage under the folder) whose UI thread is the calling thread.</summary>
        public Host(string folder = null)
        {
            this.Device = Device.Reset(folder ?? Path.Combine(Path.GetTempPath(), "android-device-" + Guid.NewGuid().ToString("N")));
            this.Device.Loop.Attach();
        }

        public Device Device { get; }

        public Application Application { get; private set; }

        /// <summary>Starts the brand's app: its application object, then its launcher activity.</summary>
        public void Start(string brand)
        {
            if (!Brands.TryGetValue(brand, out var applicationType))
            {
                throw new ArgumentException("Unknown brand " + brand + "; the brands are " + string.Join(", ", Brands.Keys));
            }
            this.brand = brand;
            this.Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            this.Device.Application = this.Application;
            this.Application.OnCreate();
            this.Device.Launch((Activity)Activator.CreateInstance(Launcher));
            this.Device.Loop.RunPending();
        }

        private static Type Launcher => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(Types)
            .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true && typeof(Activity).IsAssignableFrom(t));

        /// <summary>A link to the app opened elsewhere: the system starts the app's launcher activity with a view intent for it.</summary>
        public void Open(string link)
        {
            var activity = (Activity)Activator.CreateInstance(Launcher);
            activity.Intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(link));
            this.Device.Launch(activity);
            this.Device.Loop.RunPending();
        }

        /// <summary>The app's process ends and starts again on the same device (storage is kept).</summary>
        public void Restart()
        {
            foreach (var activity in this.Device.Windows.OfType<Activity>().Reverse().ToList())
            {
                this.Device.FinishActivity(activity);
            }
            this.Device.Windows.Clear();
            this.Start(this.brand);
        }

        /// <summary>Runs the UI queue until nothing happened for the quiet time.</summary>
        public void Settle(int quietMilliseconds = 400, int timeoutMilliseconds = 15000) =>
            this.Device.Loop.PumpUntilQuiet(TimeSpan.FromMilliseconds(quietMilliseconds), TimeSpan.FromMilliseconds(timeoutMilliseconds));

        /// <summary>Runs the UI queue until the condition holds; false when the time ran out.</summary>
        public bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 15000) =>
            this.Device.Loop.PumpUntil(condition, TimeSpan.FromMilliseconds(timeoutMilliseconds));

        /// <summary>Waits until a visible view with that id is on screen and returns it.</summary>
        public View WaitForView(string id, int timeoutMilliseconds = 15000)
        {
            View view = null;
            return this.WaitFor(() => (view = this.Find(id)) != null, timeoutMilliseconds) ? view : throw new TimeoutException("No view " + id + " on screen:\n" + this.Screen());
        }

        /// <summary>Waits until the screen text contains the text.</summary>
        public void WaitForText(string text, int timeoutMilliseconds = 15000)
        {
            if (!this.WaitFor(() => this.printer.Print(this.Device, false).Contains(text), timeoutMilliseconds))
            {
                throw new TimeoutException("No \"" + text + "\" on screen:\n" + this.Screen());
            }
        }

        /// <summary>The windows on screen, topmost first: dialogs over the top activity.</summary>
        public IEnumerable<View> WindowRoots
        {
            get
            {
                var top = this.Device.TopActivity;
                var windows = this.Device.Windows.ToList();
                var start = top == null ? 0 : windows.IndexOf(top);
                return windows.Skip(start).OfType<IWindowContent>().Select(w => w.ContentView).Reverse().ToList();
            }
        }

        /// <summary>
        /// The visible view with that id (a project id or a platform one like button1), topmost window first;
        /// "id#n" is the n-th visible view with that id in screen order (lists nested in list items share ids).
        /// </summary>
        public View Find(string id)
        {
            var number = id.Contains('#') && int.TryParse(id[(id.IndexOf('#') + 1)..], out var n) ? n : 1;
            id = id.Contains('#') ? id[..id.IndexOf('#')] : id;
            foreach (var root in this.WindowRoots)
            {
                var found = FindVisible(root, id, ref number);
                if (found != null)
                {
                    return found;
                }
                if (root.Visibility == ViewStates.Visible && IsModal(root))
                {
                    return null;
                }
            }
            return null;
        }

        private static bool IsModal(View root) => root.RootView != null && !(root.Context is Activity activity && (activity as IWindowContent).ContentView == root);

        private static View FindVisible(View view, string id)
        {
            var number = 1;
            return FindVisible(view, id, ref number);
        }

        private static View FindVisible(View view, string id, ref int number)
        {
            if (view.Visibility != ViewStates.Visible || view.Alpha <= 0f)
            {
                return null;
            }
            if (ScreenPrinter.IdName(view.Id) == id && --number == 0)
            {
                return view;
            }
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    var found = FindVisible(child, id, ref number);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>The view on screen, or the action view (a search field) of a toolbar menu item with that id.</summary>
        private View Require(string id) => this.Find(id)
            ?? this.VisibleMenus().SelectMany(m => m.Items).FirstOrDefault(i => ScreenPrinter.IdName(i.ItemId) == id && i.IsVisible)?.ActionView
            ?? throw new ArgumentException("No view \"" + id + "\" on screen");

        public void Tap(string id)
        {
            var view = this.Require(id);
            if (view is AndroidX.AppCompat.Widget.Toolbar toolbar)
            {
                if (!toolbar.PerformNavigationClick())
                {
                    throw new InvalidOperationException(id + " shows no navigation icon");
                }
            }
            else if (!view.PerformClick() && !view.Enabled)
            {
                throw new InvalidOperationException(id + " is disabled");
            }
        }

        public void LongTap(string id) => this.Require(id).PerformLongClick();

        public void Type(string id, string text)
        {
            switch (this.Require(id))
            {
                case AndroidX.AppCompat.Widget.SearchView searchView:
                    searchView.SetQuery(text, false);
                    break;
                case TextView textView:
                    textView.RequestFocus();
                    textView.Text = text;
                    break;
                default:
                    throw new ArgumentException(id + " takes no text");
            }
        }

        /// <summary>The keyboard's action key (search, go) on a text field.</summary>
        public void Submit(string id)
        {
            switch (this.Require(id))
            {
                case AndroidX.AppCompat.Widget.SearchView searchView:
                    searchView.Submit();
                    break;
                case TextView textView:
                    textView.OnEditorAction(textView.ImeOptions != Android.Views.InputMethods.ImeAction.ImeNull ? textView.ImeOptions : Android.Views.InputMethods.ImeAction.Go);
                    break;
                default:
                    throw new ArgumentException(id + " takes no text");
            }
        }

        public void Item(string listId, int position, bool longPress = false) => this.Item(this.Require(listId), listId, position, longPress);

        /// <summary>Item n of a list; "n/m" is item m of the list with the same id inside item n (a row of a list of rows).</summary>
        public void Item(string listId, string path, bool longPress = false)
        {
            var list = this.Require(listId);
            var positions = path.Split('/').Select(int.Parse).ToArray();
            foreach (var position in positions.Take(positions.Length - 1))
            {
                var holder = (list as AndroidX.RecyclerView.Widget.RecyclerView)?.FindViewHolderForAdapterPosition(position) ?? throw new ArgumentException(listId + " has no item " + position);
                list = FindVisible(holder.ItemView, listId) ?? throw new ArgumentException("Item " + position + " of " + listId + " holds no " + listId);
            }
            this.Item(list, listId, positions[positions.Length - 1], longPress);
        }

        private void Item(View view, string listId, int position, bool longPress)
        {
            switch (view)
            {
                case AndroidX.RecyclerView.Widget.RecyclerView list:
                    var holder = list.FindViewHolderForAdapterPosition(position) ?? throw new ArgumentException(listId + " has no item " + position);
                    if (longPress)
                    {
                        holder.ItemView.PerformLongClick();
                    }
                    else if (!holder.ItemView.PerformClick())
                    {
                        // The tap lands on the clickable view the item holds (a button filling the item).
                        ScreenPrinter.VisibleViews(holder.ItemView).FirstOrDefault(v => v != holder.ItemView && v.HasOnClickListeners)?.PerformClick();
                    }
                    break;
                case ListView listView:
                    listView.PerformItemClick(position);
                    break;
                case AutoCompleteTextView dropDown:
                    dropDown.ListSelection = position;
                    dropDown.PerformCompletion();
                    break;
                case Google.Android.Material.Tabs.TabLayout tabs:
                    (tabs.GetTabAt(position) ?? throw new ArgumentException(listId + " has no tab " + position)).Select();
                    break;
                default:
                    throw new ArgumentException(listId + " is not a list");
            }
        }

        /// <summary>Selects a menu item shown on screen (toolbar, bottom navigation, options menu).</summary>
        public void Menu(string itemId)
        {
            foreach (var menu in this.VisibleMenus())
            {
                var item = menu.Items.FirstOrDefault(i => ScreenPrinter.IdName(i.ItemId) == itemId && i.IsVisible);
                if (item != null)
                {
                    if (!item.Perform() && !item.IsEnabled)
                    {
                        throw new InvalidOperationException(itemId + " is disabled");
                    }
                    return;
                }
            }
            throw new ArgumentException("No menu item \"" + itemId + "\" on screen");
        }

        private IEnumerable<Android.Views.Menu> VisibleMenus()
        {
            foreach (var root in this.WindowRoots)
            {
                foreach (var view in ScreenPrinter.VisibleViews(root))
                {
                    switch (view)
                    {
                        case AndroidX.AppCompat.Widget.Toolbar toolbar:
                            yield return (Android.Views.Menu)toolbar.Menu;
                            break;
                        case Google.Android.Material.Navigation.NavigationBarView navigation:
                            yield return (Android.Views.Menu)navigation.Menu;
                            break;
                    }
                }
            }
            if (this.Device.TopActivity?.OptionsMenu is Android.Views.Menu options)
            {
                yield return options;
            }
        }

        /// <summary>Pull to refresh on a swipe-refresh layout.</summary>
        public void Refresh(string id)
        {
            var view = this.Require(id);
            for (var current = view; current != null; current = current.Parent as View)
            {
                if (current is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout layout)
                {
                    layout.PerformRefresh();
                    return;
                }
            }
            throw new ArgumentException(id + " cannot be pulled to refresh");
        }

        /// <summary>The back key: the topmost dialog gets it first, else the activity.</summary>
        public void Back()
        {
            var top = this.Device.Windows.LastOrDefault();
            if (top is Dialog dialog)
            {
                dialog.OnBackPressed();
            }
            else
            {
                this.Device.TopActivity?.OnBackPressed();
            }
        }

        /// <summary>The screen as text (windows, visible views, lists), with the messages shown since the last look.</summary>
        public string Screen() => this.printer.Print(this.Device, true);

        /// <summary>Runs one typed command; returns what to print.</summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }
            string Argument(int index) => words.Length > index ? words[index] : throw new ArgumentException(words[0] + " needs more arguments");
            switch (words[0])
            {
                case "tap":
                    this.Tap(Argument(1));
                    break;
                case "longtap":
                    this.LongTap(Argument(1));
                    break;
                case "type":
                    this.Type(Argument(1), words.Length > 2 ? words[2] : string.Empty);
                    break;
                case "submit":
                    this.Submit(Argument(1));
                    break;
                case "item":
                    this.Item(Argument(1), Argument(2));
                    break;
                case "itemlong":
                    this.Item(Argument(1), Argument(2), true);
                    break;
                case "menu":
                    this.Menu(Argument(1));
                    break;
                case "refresh":
                    this.Refresh(Argument(1));
                    break;
                case "back":
                    this.Back();
                    break;
                case "wait":
                    this.WaitFor(() => false, (int)(double.Parse(Argument(1), System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    break;
                case "restart":
                    this.Restart();
                    break;
                case "open":
                    this.Open(Argument(1));
                    break;
                case "show":
                    break;
                default:
                    throw new ArgumentException("Unknown command " + words[0]);
            }
            // A user looks again after a moment, and waits a while longer for a spinner on screen.
            this.Settle(1000);
            if (this.WaitFor(() => !this.WindowRoots.SelectMany(ScreenPrinter.VisibleViews).Any(ScreenPrinter.IsLoading), 5000))
            {
                this.Settle();
            }
            return this.Screen();
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
