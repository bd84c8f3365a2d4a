// Stand-in for Android.Views.LayoutInflater: builds the view tree from the app's layout XML. An
// element name is a stand-in widget (TextView, androidx..., com.google.android.material...) or a
// project view class (its namespace in lower case, as the Android build writes it); android:id gives
// the id. <include>, <merge> and fragment containers (android:name) work as on Android.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly object typeIndexLock = new object();

        private static Dictionary<string, Type> typeIndex;

        private static readonly string[] shortNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        private LayoutInflater(Context context, AndroidX.Fragment.App.FragmentManager fragmentManager)
        {
            this.Context = context;
            this.FragmentManager = fragmentManager;
        }

        public Context Context { get; }

        /// <summary>Where fragments named in a layout are added (the activity's or a fragment's child manager).</summary>
        internal AndroidX.Fragment.App.FragmentManager FragmentManager { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context, (context as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager);

        internal static LayoutInflater For(Context context, AndroidX.Fragment.App.FragmentManager fragmentManager) => new LayoutInflater(context, fragmentManager);

        public View Inflate(int resource, ViewGroup root) => this.Inflate(resource, root, root != null);

        /// <summary>
        /// Views get no onFinishInflate call once their children are added, and a root that is not
        /// attached to is never asked to generateLayoutParams for the new view; Android does both.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var document = XDocument.Parse(this.Context.Resources.GetXml(resource));
            var element = document.Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                this.InflateChildren(element, root);
                return root;
            }
            var view = this.CreateView(element, root);
            if (view is ViewGroup group)
            {
                this.InflateChildren(element, group);
            }
            this.FinishFragmentContainer(element, view);
            if (root != null && attachToRoot)
            {
                root.AddView(view, view.LayoutParameters);
                return root;
            }
            return view;
        }

        private void InflateChildren(XElement parentElement, ViewGroup parent)
        {
            foreach (var element in parentElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    // Only the include tag's id is carried over to the included view; Android also
                    // lets the include tag's layout_* attributes replace the included root's
                    // layout params.
                    case "include":
                        var layout = LayoutAttributes.Read(element, "layout");
                        var included = this.Inflate(Resources.IdOf("layout", layout.Substring(layout.IndexOf('/') + 1)), parent, false);
                        var attributes = new LayoutAttributes(element, this.Context.Resources);
                        if (attributes.Id > 0)
                        {
                            included.Id = attributes.Id;
                        }
                        parent.AddView(included, included.LayoutParameters);
                        break;
                    case "merge":
                        this.InflateChildren(element, parent);
                        break;
                    // Both elements are skipped here; Android requests focus for the parent from
                    // requestFocus and sets a keyed tag on the parent from tag.
                    case "requestFocus":
                    case "tag":
                        break;
                    default:
                        var view = this.CreateView(element, parent);
                        if (view is ViewGroup group)
                        {
                            this.InflateChildren(element, group);
                        }
                        parent.AddView(view, view.LayoutParameters);
                        this.FinishFragmentContainer(element, view);
                        break;
                }
            }
        }

        private View CreateView(XElement element, ViewGroup parent)
        {
            var name = element.Name.LocalName;
            if (name == "fragment")
            {
                name = "androidx.fragment.app.FragmentContainerView";
            }
            else if (name == "view")
            {
                name = (string)element.Attribute("class");
            }
            var type = FindViewType(name) ?? throw new InflateException("Binary XML file: Error inflating class " + name);
            var attributes = new LayoutAttributes(element, this.Context.Resources);
            var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                ?? throw new InflateException(type.FullName + " has no (Context, IAttributeSet) constructor");
            try
            {
                return (View)constructor.Invoke(new object[] { this.Context, attributes });
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A fragment container naming a fragment (android:name) gets that fragment added into it.</summary>
        private void FinishFragmentContainer(XElement element, View view)
        {
            var fragmentName = LayoutAttributes.Read(element, "name") ?? LayoutAttributes.Read(element, "class");
            if (view is not AndroidX.Fragment.App.FragmentContainerView || fragmentName == null)
            {
                return;
            }
            if (this.FragmentManager == null)
            {
                throw new InflateException("Fragment " + fragmentName + " needs a fragment manager to be added to");
            }
            var fragment = AndroidX.Fragment.App.FragmentFactory.Instantiate(fragmentName);
            var graph = LayoutAttributes.Read(element, "navGraph");
            if (graph != null)
            {
                var arguments = new Android.OS.Bundle();
                arguments.PutInt(AndroidX.Navigation.Fragment.NavHostFragment.GraphArgument, Resources.IdOf("navigation", graph.Substring(graph.IndexOf('/') + 1)));
                arguments.PutBoolean(AndroidX.Navigation.Fragment.NavHostFragment.DefaultNavHostArgument, LayoutAttributes.Read(element, "defaultNavHost") == "true");
                fragment.Arguments = arguments;
            }
            this.FragmentManager.AddFromLayout((AndroidX.Fragment.App.FragmentContainerView)view, fragment);
        }

        private static Type FindViewType(string name)
        {
            lock (typeIndexLock)
            {
                if (typeIndex == null)
                {
                    // Names match without regard to case here, while Android's class lookup is
                    // case sensitive.
                    typeIndex = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        IndexAssembly(assembly);
                    }
                    AppDomain.CurrentDomain.AssemblyLoad += (_, args) =>
                    {
                        lock (typeIndexLock)
                        {
                            IndexAssembly(args.LoadedAssembly);
                        }
                    };
                }
                if (!name.Contains('.'))
                {
                    foreach (var space in shortNamespaces)
                    {
                        if (typeIndex.TryGetValue(space + "." + name, out var shortType))
                        {
                            return shortType;
                        }
                    }
                }
                return typeIndex.TryGetValue(name, out var type) ? type : null;
            }
        }

        private static void IndexAssembly(Assembly assembly)
        {
            if (assembly.IsDynamic)
            {
                return;
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types.Where(t => typeof(View).IsAssignableFrom(t) && t.FullName != null))
            {
                typeIndex[type.FullName] = type;
                typeIndex["com." + type.FullName] = type;
                if (type.GetCustomAttribute<Android.Runtime.RegisterAttribute>() is { } register)
                {
                    typeIndex[register.Name.Replace('/', '.')] = type;
                }
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    /// <summary>The attributes of one layout element, by local name (android:, app: and plain alike).</summary>
    public sealed class LayoutAttributes : Java.Lang.Object, IAttributeSet
    {
        private readonly List<(string Name, string Value)> attributes;

        private readonly Resources resources;

        public LayoutAttributes(XElement element, Resources resources)
        {
            this.resources = resources;
            this.attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => (a.Name.LocalName, a.Value)).ToList();
            var id = this.Get("id");
            this.Id = id == null ? -1 : Resources.IdOf("id", id.Substring(id.IndexOf('/') + 1));
        }

        public int Id { get; }

        public int AttributeCount => this.attributes.Count;

        public string GetAttributeName(int index) => this.attributes[index].Name;

        public string GetAttributeValue(int index) => this.attributes[index].Value;

        /// <summary>
        /// The namespace is ignored and the first attribute with that local name wins, so android:x
        /// and app:x are not told apart, unlike Android's AttributeSet.
        /// </summary>
        public string GetAttributeValue(string namespaceUri, string name) => this.Get(name);

        public static string Read(XElement element, string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        public string Get(string name) => this.attributes.FirstOrDefault(a => a.Name == name).Value;

        /// <summary>A text attribute, with @string/ references resolved.</summary>
        public string GetString(string name)
        {
            var value = this.Get(name);
            if (value != null && value.StartsWith("@string/", StringComparison.Ordinal))
            {
                return this.resources.GetString(Resources.IdOf("string", value.Substring(8)));
            }
            return value;
        }

        public int GetResourceId(string name, string kind)
        {
            var value = this.Get(name);
            return value != null && value.StartsWith("@", StringComparison.Ordinal) ? Resources.IdOf(kind, value.Substring(value.IndexOf('/') + 1)) : 0;
        }

        public ViewGroup.LayoutParams CreateLayoutParams()
        {
            var layoutParams = new ViewGroup.MarginLayoutParams(this.Size("layout_width"), this.Size("layout_height"));
            var margin = this.Dimension("layout_margin");
            // Start and end always land on left and right, as in a left-to-right layout; Android
            // swaps them when the layout direction is right to left.
            layoutParams.SetMargins(
                this.Dimension("layout_marginStart") ?? this.Dimension("layout_marginLeft") ?? margin ?? 0,
                this.Dimension("layout_marginTop") ?? margin ?? 0,
                this.Dimension("layout_marginEnd") ?? this.Dimension("layout_marginRight") ?? margin ?? 0,
                this.Dimension("layout_marginBottom") ?? margin ?? 0);
            return layoutParams;
        }

        /// <summary>
        /// A missing layout_width or layout_height becomes wrap_content here; Android's
        /// ViewGroup.LayoutParams throws when either is missing.
        /// </summary>
        private int Size(string name) => this.Get(name) switch
        {
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            _ => this.Dimension(name) ?? ViewGroup.LayoutParams.WrapContent
        };

        private int? Dimension(string name)
        {
            var value = this.Get(name);
            // Theme references (?attr/...) give null here, so the caller's fallback is used;
            // Android resolves them against the theme.
            if (value == null || value.StartsWith("?", StringComparison.Ordinal))
            {
                return null;
            }
            if (value.StartsWith("@dimen/", StringComparison.Ordinal))
            {
                return this.resources.GetDimensionPixelSize(Resources.IdOf("dimen", value.Substring(7)));
            }
            return (int)Math.Round(this.resources.ParseDimension(value));
        }
    }
}
