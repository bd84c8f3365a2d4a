// Stand-in for the Material components binding (Google.Android.Material.*): buttons, toolbars,
// text fields with errors, tabs, bottom navigation, progress indicators, checkable widgets,
// snackbars (shown on the device's message line), bottom sheets and the Material dialog builder.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Button
{
    public class MaterialButton : AndroidX.AppCompat.Widget.AppCompatButton
    {
        public MaterialButton(Context context) : base(context)
        {
        }

        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MaterialButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public ColorStateList IconTint { get; set; }

        public ColorStateList StrokeColor { get; set; }

        public Drawable Icon { get; set; }

        public int CornerRadius { get; set; }

        public bool Checkable { get; set; }

        public bool Checked { get; set; }

        public void SetIconResource(int iconResourceId) => this.Icon = iconResourceId == 0 ? null : new ResourceDrawable(iconResourceId);

        public void SetIconTintResource(int resId) => this.IconTint = this.Resources.GetColorStateList(resId);
    }
}

namespace Google.Android.Material.AppBar
{
    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context context) : base(context)
        {
        }

        public MaterialToolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context)
        {
            this.Orientation = global::Android.Widget.Orientation.Vertical;
        }

        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Orientation = global::Android.Widget.Orientation.Vertical;
        }

        public void SetExpanded(bool expanded)
        {
        }

        public void SetExpanded(bool expanded, bool animate)
        {
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context) : base(context)
        {
        }

        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
            this.Orientation = global::Android.Widget.Orientation.Vertical;
        }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Orientation = global::Android.Widget.Orientation.Vertical;
            if (attrs is LayoutAttributes attributes)
            {
                this.Hint = attributes.GetString("hint");
            }
        }

        public string Hint { get; set; }

        /// <summary>The error line under the field; null hides it.</summary>
        public string Error { get; set; }

        public bool ErrorEnabled { get; set; }

        public string HelperText { get; set; }

        public ColorStateList BoxStrokeColorStateList { get; set; }

        public ColorStateList DefaultHintTextColor { get; set; }

        public ColorStateList HintTextColor { get; set; }

        public ColorStateList EndIconTintList { get; set; }

        public int BoxStrokeColor { get; set; }

        public EditText EditText => this.Children.OfType<EditText>().FirstOrDefault() ?? this.Children.OfType<ViewGroup>().SelectMany(g => g.Children).OfType<EditText>().FirstOrDefault();

        public void SetBoxStrokeColorStateList(ColorStateList colors) => this.BoxStrokeColorStateList = colors;

        public void SetEndIconOnClickListener(View.IOnClickListener listener)
        {
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class MaterialAutoCompleteTextView : AutoCompleteTextView
    {
        public MaterialAutoCompleteTextView(Context context) : base(context)
        {
        }

        public MaterialAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    public class CircularProgressIndicator : ProgressBar
    {
        private int[] indicatorColor = { Color.Black };

        public CircularProgressIndicator(Context context) : base(context)
        {
        }

        public CircularProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int IndicatorSize { get; set; }

        public int TrackThickness { get; set; }

        public void SetIndicatorColor(params int[] colors) => this.indicatorColor = colors;

        public int[] GetIndicatorColor() => this.indicatorColor;
    }

    public class LinearProgressIndicator : ProgressBar
    {
        public LinearProgressIndicator(Context context) : base(context)
        {
        }

        public LinearProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.CheckBox
{
    public class MaterialCheckBox : global::Android.Widget.CheckBox
    {
        public MaterialCheckBox(Context context) : base(context)
        {
        }

        public MaterialCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.RadioButton
{
    public class MaterialRadioButton : global::Android.Widget.RadioButton
    {
        public MaterialRadioButton(Context context) : base(context)
        {
        }

        public MaterialRadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.Chip
{
    public class Chip : global::Android.Widget.CheckBox
    {
        public Chip(Context context) : base(context)
        {
        }

        public Chip(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ColorStateList ChipBackgroundColor { get; set; }

        public bool CloseIconVisible { get; set; }
    }

    public class ChipGroup : LinearLayout
    {
        public ChipGroup(Context context) : base(context)
        {
        }

        public ChipGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>Tabs with their texts; selecting one raises TabSelected (the host: "item &lt;tab layout id&gt; n").</summary>
    public class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> tabs = new List<Tab>();

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class Tab : Java.Lang.Object
        {
            internal TabLayout Parent { get; set; }

            public string Text { get; private set; }

            public Java.Lang.Object Tag { get; set; }

            public int Position => this.Parent?.tabs.IndexOf(this) ?? -1;

            public bool IsSelected => this.Parent?.SelectedTab == this;

            public Tab SetText(string text)
            {
                this.Text = text;
                return this;
            }

            public Tab SetTag(Java.Lang.Object tag)
            {
                this.Tag = tag;
                return this;
            }

            public void Select() => this.Parent?.SelectTab(this);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                this.Tab = tab;
            }

            public Tab Tab { get; }
        }

        public class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab)
            {
                this.Tab = tab;
            }

            public Tab Tab { get; }
        }

        public class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab)
            {
                this.Tab = tab;
            }

            public Tab Tab { get; }
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public event EventHandler<TabUnselectedEventArgs> TabUnselected;

        public event EventHandler<TabReselectedEventArgs> TabReselected;

        public IReadOnlyList<Tab> Tabs => this.tabs;

        public int TabCount => this.tabs.Count;

        public Tab SelectedTab { get; private set; }

        public int SelectedTabPosition => this.SelectedTab?.Position ?? -1;

        public Tab NewTab() => new Tab();

        public Tab GetTabAt(int index) => index >= 0 && index < this.tabs.Count ? this.tabs[index] : null;

        public void AddTab(Tab tab) => this.AddTab(tab, this.tabs.Count == 0);

        public void AddTab(Tab tab, bool setSelected)
        {
            tab.Parent = this;
            this.tabs.Add(tab);
            if (setSelected)
            {
                this.SelectTab(tab);
            }
        }

        public void RemoveAllTabs()
        {
            this.tabs.Clear();
            this.SelectedTab = null;
        }

        public void SelectTab(Tab tab)
        {
            if (this.SelectedTab == tab)
            {
                this.TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                return;
            }
            var previous = this.SelectedTab;
            this.SelectedTab = tab;
            if (previous != null)
            {
                this.TabUnselected?.Invoke(this, new TabUnselectedEventArgs(previous));
            }
            if (tab != null)
            {
                this.TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
            }
        }

        public void SetTabTextColors(Color normalColor, Color selectedColor)
        {
        }

        public void SetTabTextColors(int normalColor, int selectedColor)
        {
        }

        public void SetSelectedTabIndicatorColor(Color color)
        {
        }

        public void SetSelectedTabIndicatorColor(int color)
        {
        }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        private readonly global::Android.Views.Menu menu = new global::Android.Views.Menu();

        public NavigationBarView(Context context) : base(context)
        {
        }

        public NavigationBarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is LayoutAttributes attributes)
            {
                var menuRes = attributes.GetResourceId("menu", "menu");
                if (menuRes != 0)
                {
                    new MenuInflater(context).Inflate(menuRes, this.menu);
                    this.SelectedItemId = this.menu.Items.FirstOrDefault()?.ItemId ?? 0;
                    this.menu.SetSelectionHandler(this.Select);
                    foreach (var item in this.menu.Items)
                    {
                        // Checking an item from code selects it, as the bar's menu presenter does.
                        item.CheckedChanged = this.Checked;
                    }
                }
            }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                this.Handled = handled;
                this.Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        public class ItemReselectedEventArgs : EventArgs
        {
            public ItemReselectedEventArgs(IMenuItem item)
            {
                this.Item = item;
            }

            public IMenuItem Item { get; }
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<ItemReselectedEventArgs> ItemReselected;

        public IMenu Menu => this.menu;

        public int SelectedItemId { get; set; }

        public ColorStateList ItemIconTintList { get; set; }

        public ColorStateList ItemTextColor { get; set; }

        private void Checked(global::Android.Views.MenuItem item)
        {
            this.SelectedItemId = item.ItemId;
            foreach (var each in this.menu.Items.Where(i => i != item && i.IsChecked))
            {
                each.SetChecked(false);
            }
        }

        private bool Select(IMenuItem item)
        {
            if (item.ItemId == this.SelectedItemId)
            {
                this.ItemReselected?.Invoke(this, new ItemReselectedEventArgs(item));
                return true;
            }
            var args = new ItemSelectedEventArgs(true, item);
            this.ItemSelected?.Invoke(this, args);
            if (args.Handled)
            {
                this.SelectedItemId = item.ItemId;
                foreach (var each in this.menu.Items)
                {
                    each.SetChecked(each == item);
                }
            }
            return args.Handled;
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>A snackbar's text goes to the device's message line when shown.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private Snackbar(View view, string text, int duration)
        {
            this.View = view;
            this.Text = text;
        }

        public View View { get; }

        public string Text { get; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);

        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view, view.Resources.GetString(resId), duration);

        public Snackbar SetTextColor(Color color) => this;

        public Snackbar SetTextColor(int color) => this;

        public Snackbar SetBackgroundTint(int color) => this;

        public Snackbar SetActionTextColor(int color) => this;

        public Snackbar SetAnchorView(View view) => this;

        public Snackbar SetAction(string text, Action<View> action) => this;

        public void Show() => Device.Current.Messages.Add(this.Text);

        public void Dismiss()
        {
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;
        public const int StateHalfExpanded = 6;

        public int State { get; set; } = StateCollapsed;

        public bool SkipCollapsed { get; set; }

        public int PeekHeight { get; set; }

        public bool Draggable { get; set; } = true;
    }

    public class BottomSheetDialog : AndroidX.AppCompat.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context)
        {
        }

        public BottomSheetDialog(Context context, int theme) : base(context, theme)
        {
        }

        public BottomSheetBehavior Behavior { get; } = new BottomSheetBehavior();
    }

    public class BottomSheetDialogFragment : AndroidX.Fragment.App.AppCompatDialogFragment
    {
        public override global::Android.App.Dialog OnCreateDialog(global::Android.OS.Bundle savedInstanceState) => new BottomSheetDialog(this.RequireContext(), this.Theme);
    }
}

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        public MaterialAlertDialogBuilder(Context context) : base(context)
        {
        }

        public MaterialAlertDialogBuilder(Context context, int overrideThemeResId) : base(context, overrideThemeResId)
        {
        }

        public new MaterialAlertDialogBuilder SetTitle(string title) => (MaterialAlertDialogBuilder)base.SetTitle(title);

        public new MaterialAlertDialogBuilder SetTitle(int titleId) => (MaterialAlertDialogBuilder)base.SetTitle(titleId);

        public new MaterialAlertDialogBuilder SetTitle(Java.Lang.ICharSequence title) => (MaterialAlertDialogBuilder)base.SetTitle(title);

        public new MaterialAlertDialogBuilder SetMessage(string message) => (MaterialAlertDialogBuilder)base.SetMessage(message);

        public new MaterialAlertDialogBuilder SetMessage(int messageId) => (MaterialAlertDialogBuilder)base.SetMessage(messageId);

        public new MaterialAlertDialogBuilder SetMessage(Java.Lang.ICharSequence message) => (MaterialAlertDialogBuilder)base.SetMessage(message);

        public new MaterialAlertDialogBuilder SetView(View view) => (MaterialAlertDialogBuilder)base.SetView(view);

        public new MaterialAlertDialogBuilder SetView(int layoutResId) => (MaterialAlertDialogBuilder)base.SetView(layoutResId);

        public new MaterialAlertDialogBuilder SetCancelable(bool cancelable) => (MaterialAlertDialogBuilder)base.SetCancelable(cancelable);

        public new MaterialAlertDialogBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetPositiveButton(text, handler);

        public new MaterialAlertDialogBuilder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => (MaterialAlertDialogBuilder)base.SetPositiveButton(text, listener);

        public new MaterialAlertDialogBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetNegativeButton(text, handler);

        public new MaterialAlertDialogBuilder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => (MaterialAlertDialogBuilder)base.SetNegativeButton(text, listener);

        public new MaterialAlertDialogBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetNeutralButton(text, handler);

        public new MaterialAlertDialogBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetItems(items, handler);

        public new MaterialAlertDialogBuilder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetSingleChoiceItems(items, checkedItem, handler);

        public new MaterialAlertDialogBuilder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => (MaterialAlertDialogBuilder)base.SetOnDismissListener(listener);

        public MaterialAlertDialogBuilder SetBackgroundInsetStart(int inset) => this;

        public MaterialAlertDialogBuilder SetBackgroundInsetEnd(int inset) => this;
    }
}
