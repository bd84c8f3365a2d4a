// Stand-in for Android.Content.Res: resources as the device reads them from the app package. The
// ids come from the generated _Microsoft.Android.Resource.Designer; the files are the resource XML
// embedded (as "res/...") in the app assembly and the libraries it references, the app's own
// overriding the libraries'.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        NightUndefined = 0x00,
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; }

        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public int ScreenWidthDp { get; set; } = 411;

        public int ScreenHeightDp { get; set; } = 891;

        public int SmallestScreenWidthDp { get; set; } = 411;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            // The state sets are dropped and the last color becomes the only one, so every state
            // gives DefaultColor, while Android keeps a color per state set.
            this.DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { System.Array.Empty<int>() }, new[] { color.ToArgb() });
    }

    public class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> kindNames = new Dictionary<string, string>
        {
            { "Animation", "anim" }, { "Animator", "animator" }, { "Array", "array" }, { "Attribute", "attr" }, { "Boolean", "bool" },
            { "Color", "color" }, { "Dimension", "dimen" }, { "Drawable", "drawable" }, { "Font", "font" }, { "Id", "id" },
            { "Integer", "integer" }, { "Layout", "layout" }, { "Menu", "menu" }, { "Mipmap", "mipmap" }, { "Navigation", "navigation" },
            { "String", "string" }, { "Style", "style" }, { "Styleable", "styleable" }, { "Xml", "xml" }
        };

        private static readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();

        private static readonly Dictionary<(string Kind, string Name), int> ids = new Dictionary<(string, string), int>();

        private static Resources current;

        private readonly Assembly application;

        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        private readonly Dictionary<(string Kind, string Name), XElement> values = new Dictionary<(string, string), XElement>();

        private readonly Dictionary<(string Kind, string Name), XElement> nightValues = new Dictionary<(string, string), XElement>();

        static Resources()
        {
            foreach (var kind in typeof(_Microsoft.Android.Resource.Designer.ResourceConstant).GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    var key = (kindNames[kind.Name], field.Name);
                    var id = (int)field.GetRawConstantValue();
                    names[id] = key;
                    ids[key] = id;
                }
            }
        }

        private Resources(Assembly application)
        {
            this.application = application;
            // Values of every package merge (the app's win); other files are replaced whole.
            var valueFiles = new List<(string Path, string Text)>();
            foreach (var assembly in PackageAssemblies(application))
            {
                foreach (var resourceName in assembly.GetManifestResourceNames().Where(n => n.StartsWith("res/", StringComparison.Ordinal)))
                {
                    using var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName));
                    var path = resourceName.Substring(4);
                    if (path.StartsWith("values", StringComparison.Ordinal))
                    {
                        valueFiles.Add((path, reader.ReadToEnd()));
                    }
                    else
                    {
                        this.files[path] = reader.ReadToEnd();
                    }
                }
            }
            foreach (var file in valueFiles)
            {
                // Only the night qualifier is honoured here. Files from any other values-* folder
                // (language, version, orientation) merge into the default values, with the later
                // file winning, while Android picks among them by the current configuration.
                var target = file.Path.StartsWith("values-night/", StringComparison.Ordinal) ? this.nightValues : this.values;
                foreach (var element in XDocument.Parse(file.Text).Root.Elements())
                {
                    var name = (string)element.Attribute("name");
                    var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    kind = kind is "string-array" or "integer-array" ? "array" : kind;
                    if (name != null && kind != null)
                    {
                        target[(kind, name.Replace('.', '_'))] = element;
                    }
                }
            }
        }

        /// <summary>The resources of the running application (the device's application assembly).</summary>
        public static Resources Current
        {
            get
            {
                var assembly = Device.Current.Application?.GetType().Assembly ?? Assembly.GetEntryAssembly();
                if (current == null || current.application != assembly)
                {
                    current = new Resources(assembly);
                }
                return current;
            }
        }

        /// <summary>The libraries first (in reference order), the app assembly last.</summary>
        private static IEnumerable<Assembly> PackageAssemblies(Assembly application)
        {
            var order = new List<Assembly>();
            void Visit(Assembly assembly)
            {
                if (order.Contains(assembly))
                {
                    return;
                }
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    try
                    {
                        var referenced = Assembly.Load(reference);
                        if (referenced.GetManifestResourceNames().Any(n => n.StartsWith("res/", StringComparison.Ordinal)))
                        {
                            Visit(referenced);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                    }
                }
                order.Add(assembly);
            }
            Visit(application);
            return order;
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// A new configuration is built on every read, and only the night mode comes from the
        /// device. Screen size and orientation are the fixed defaults above, not the device's.
        /// </summary>
        public Configuration Configuration => new Configuration { UiMode = Device.Current.IsNightMode ? UiMode.NightYes : UiMode.NightNo };

        public static string NameOf(int id) => names.TryGetValue(id, out var name) ? name.Name : null;

        public static (string Kind, string Name)? EntryOf(int id) => names.TryGetValue(id, out var name) ? name : null;

        public static int IdOf(string kind, string name) => ids.TryGetValue((kind, name), out var id) ? id : 0;

        /// <summary>
        /// defPackage is ignored and name is looked up as is, so the "package:type/entry" form that
        /// Android accepts gives 0 here.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => IdOf(defType, name);

        public string GetResourceEntryName(int id) => NameOf(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        /// <summary>The XML text of a file resource (layout, menu, navigation, drawable, ...), or null.</summary>
        public string GetXml(int id)
        {
            var entry = EntryOf(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return this.files.FirstOrDefault(f => f.Key == entry.Kind + "/" + entry.Name + ".xml").Value
                ?? throw new NotFoundException("Resource " + entry.Kind + "/" + entry.Name + " has no file");
        }

        private XElement Value(int id, string kind)
        {
            var entry = EntryOf(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var key = (kind, entry.Name);
            if (Device.Current.IsNightMode && this.nightValues.TryGetValue(key, out var night))
            {
                return night;
            }
            return this.values.TryGetValue(key, out var value) ? value : throw new NotFoundException("Resource " + kind + "/" + entry.Name + " has no value");
        }

        /// <summary>Follows @kind/name references to the final text.</summary>
        private string Resolve(string text, string kind)
        {
            while (text != null && text.StartsWith("@", StringComparison.Ordinal) && text.Contains('/'))
            {
                var reference = text.Substring(1).Split('/');
                var referenceKind = reference[0].TrimStart('+');
                if (referenceKind == "android")
                {
                    break;
                }
                var id = IdOf(referenceKind, reference[1]);
                if (referenceKind == "color" && this.files.TryGetValue("color/" + reference[1] + ".xml", out var selector))
                {
                    return this.Resolve((string)XDocument.Parse(selector).Root.Elements().Last().Attributes().First(a => a.Name.LocalName == "color"), kind);
                }
                text = this.Value(id, referenceKind).Value.Trim();
            }
            return text;
        }

        /// <summary>
        /// Only the \' and \n escapes are undone. Android's resource compiler also handles others
        /// such as \" and \t, strips quotes and collapses whitespace.
        /// </summary>
        public string GetString(int id) => this.Resolve(this.Value(id, "string").Value, "string").Replace("\\'", "'").Replace("\\n", "\n");

        /// <summary>
        /// Only %s, %d, %f and their numbered %n$ forms are replaced, using the invariant culture.
        /// Width and precision forms such as %.2f are left as written, unlike Android's
        /// String.format with the current locale.
        /// </summary>
        public string GetString(int id, params object[] formatArgs) => JavaFormat(this.GetString(id), formatArgs);

        public string[] GetStringArray(int id) => this.Value(id, "array").Elements("item").Select(e => this.Resolve(e.Value.Trim(), "string")).ToArray();

        public int GetInteger(int id) => int.Parse(this.Resolve(this.Value(id, "integer").Value.Trim(), "integer"), CultureInfo.InvariantCulture);

        public bool GetBoolean(int id) => bool.Parse(this.Resolve(this.Value(id, "bool").Value.Trim(), "bool"));

        public Color GetColor(int id) => new Color(this.GetColorValue(id));

        /// <summary>
        /// The theme is ignored here, while Android uses it to resolve theme attributes in colors
        /// and color state lists.
        /// </summary>
        public Color GetColor(int id, Theme theme) => this.GetColor(id);

        /// <summary>
        /// A color selector file gives a list with a single color here, the color of its last item,
        /// with no states.
        /// </summary>
        public ColorStateList GetColorStateList(int id) => new ColorStateList(new[] { System.Array.Empty<int>() }, new[] { this.GetColorValue(id) });

        public ColorStateList GetColorStateList(int id, Theme theme) => this.GetColorStateList(id);

        private int GetColorValue(int id)
        {
            var entry = EntryOf(id);
            if (entry != null && this.files.ContainsKey("color/" + entry.Value.Name + ".xml"))
            {
                return Color.ParseColor(this.Resolve("@color/" + entry.Value.Name, "color")).ToArgb();
            }
            return Color.ParseColor(this.Resolve(this.Value(id, "color").Value.Trim(), "color")).ToArgb();
        }

        public float GetDimension(int id) => this.ParseDimension(this.Resolve(this.Value(id, "dimen").Value.Trim(), "dimen"));

        /// <summary>
        /// Math.Round rounds halves to even and has no minimum. So 2.5 gives 2 here where Android
        /// gives 3, and a nonzero dimension under half a pixel gives 0 where Android returns 1 or
        /// -1.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(this.GetDimension(id));

        public float ParseDimension(string text)
        {
            var number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var value = float.Parse(number, CultureInfo.InvariantCulture);
            // Every unit other than px is multiplied by Density as if it were dp, so sp, pt, in
            // and mm values differ from Android, which scales each unit by its own factor.
            return text.EndsWith("px", StringComparison.Ordinal) ? value : value * this.DisplayMetrics.Density;
        }

        public Drawable GetDrawable(int id) => new ResourceDrawable(id);

        public Drawable GetDrawable(int id, Theme theme) => this.GetDrawable(id);

        /// <summary>Java's %s / %d / %1$s placeholders.</summary>
        private static string JavaFormat(string format, object[] args)
        {
            var next = 0;
            return System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?[sdf]", match =>
            {
                var index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : next++;
                return Convert.ToString(args[index], CultureInfo.InvariantCulture);
            });
        }

        public class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
