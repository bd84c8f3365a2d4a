// Stand-in for Android menus: menus are read from the app's menu XML and keep their items' state
// (title, visible, enabled, checked, icon, action view); the host selects an item with "menu <id>".
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        string Title { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        Drawable Icon { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetActionView(View view);
        IMenuItem SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void RemoveItem(int id);
        void Clear();
        bool HasVisibleItems { get; }
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title)
        {
            this.ItemId = itemId;
            this.Title = title;
        }

        public int ItemId { get; }

        public int GroupId { get; set; }

        public int Order { get; set; }

        public string Title { get; private set; }

        public Java.Lang.ICharSequence TitleFormatted => this.Title == null ? null : new Java.Lang.String(this.Title);

        public bool IsVisible { get; private set; } = true;

        public bool IsEnabled { get; private set; } = true;

        public bool IsChecked { get; private set; }

        public bool IsCheckable { get; private set; }

        public Drawable Icon { get; private set; }

        public Android.Content.Res.ColorStateList IconTintList { get; set; }

        public View ActionView { get; private set; }

        /// <summary>The class named by app:actionViewClass / app:actionProviderClass, created when the menu is shown.</summary>
        public string ActionViewClass { get; set; }

        /// <summary>Who hears the selection: the toolbar, navigation bar or activity that shows the menu.</summary>
        internal Func<IMenuItem, bool> Selected { get; set; }

        public IMenuItem SetTitle(string title)
        {
            this.Title = title;
            return this;
        }

        public IMenuItem SetTitle(int titleRes) => this.SetTitle(Resources.Current.GetString(titleRes));

        public IMenuItem SetVisible(bool visible)
        {
            this.IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            this.IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetChecked(bool @checked)
        {
            this.IsChecked = @checked;
            if (@checked)
            {
                this.CheckedChanged?.Invoke(this);
            }
            return this;
        }

        /// <summary>Who hears that the item was checked: a navigation bar, whose menu checks one item at a time.</summary>
        internal Action<MenuItem> CheckedChanged { get; set; }

        public IMenuItem SetCheckable(bool checkable)
        {
            this.IsCheckable = checkable;
            return this;
        }

        public IMenuItem SetIcon(int iconRes) => this.SetIcon(new ResourceDrawable(iconRes));

        public IMenuItem SetIcon(Drawable icon)
        {
            this.Icon = icon;
            return this;
        }

        public IMenuItem SetActionView(View view)
        {
            this.ActionView = view;
            return this;
        }

        public IMenuItem SetShowAsAction(ShowAsAction actionEnum) => this;

        /// <summary>What tapping the item does.</summary>
        public bool Perform() => this.IsVisible && this.IsEnabled && this.Selected != null && this.Selected(this);
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        public IReadOnlyList<MenuItem> Items => this.items;

        public bool HasVisibleItems => this.items.Any(i => i.IsVisible);

        public int Size() => this.items.Count;

        public IMenuItem GetItem(int index) => this.items[index];

        public IMenuItem FindItem(int id) => this.items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title) { GroupId = groupId, Order = order };
            this.items.Add(item);
            return item;
        }

        public void RemoveItem(int id) => this.items.RemoveAll(i => i.ItemId == id);

        public void Clear() => this.items.Clear();

        internal void Add(MenuItem item) => this.items.Add(item);

        /// <summary>Routes every item's selection to the given handler.</summary>
        public void SetSelectionHandler(Func<IMenuItem, bool> handler)
        {
            foreach (var item in this.items)
            {
                item.Selected = handler;
            }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var resources = this.context?.Resources ?? Resources.Current;
            foreach (var element in XDocument.Parse(resources.GetXml(menuRes)).Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var attributes = new LayoutAttributes(element, resources);
                var item = new MenuItem(attributes.Id, attributes.GetString("title"));
                item.SetVisible(attributes.Get("visible") != "false");
                item.SetEnabled(attributes.Get("enabled") != "false");
                item.SetCheckable(attributes.Get("checkable") == "true");
                item.SetChecked(attributes.Get("checked") == "true");
                var icon = attributes.GetResourceId("icon", "drawable");
                if (icon != 0)
                {
                    item.SetIcon(icon);
                }
                item.ActionViewClass = attributes.Get("actionViewClass") ?? attributes.Get("actionProviderClass");
                ((Menu)menu).Add(item);
            }
        }
    }
}
