// Stand-in for AndroidX.AppCompat: alert dialogs (title, message, buttons with the platform ids
// button1/2/3, choice items in a list, custom views), the toolbar (title, navigation click, menu)
// and the search view.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }

        public AppCompatDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    public class AlertDialog : AppCompatDialog
    {
        private readonly LinearLayout layout;

        private readonly TextView titleView;

        private readonly TextView messageView;

        private readonly FrameLayout customPanel;

        private readonly ListView listView;

        private readonly Dictionary<int, Android.Widget.Button> buttons = new Dictionary<int, Android.Widget.Button>();

        protected internal AlertDialog(Context context, int theme = 0) : base(context, theme)
        {
            this.layout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            this.titleView = new TextView(context) { Id = Android.Resource.Id.Title, Visibility = ViewStates.Gone };
            this.messageView = new TextView(context) { Id = Android.Resource.Id.Message, Visibility = ViewStates.Gone };
            this.customPanel = new FrameLayout(context) { Id = Android.Resource.Id.Custom, Visibility = ViewStates.Gone };
            this.listView = new ListView(context) { Id = Android.Resource.Id.List, Visibility = ViewStates.Gone };
            this.layout.AddView(this.titleView);
            this.layout.AddView(this.messageView);
            this.layout.AddView(this.listView);
            this.layout.AddView(this.customPanel);
            foreach (var (which, id) in new[] { ((int)DialogButtonType.Neutral, Android.Resource.Id.Button3), ((int)DialogButtonType.Negative, Android.Resource.Id.Button2), ((int)DialogButtonType.Positive, Android.Resource.Id.Button1) })
            {
                var button = new Android.Widget.Button(context) { Id = id, Visibility = ViewStates.Gone };
                this.buttons[which] = button;
                this.layout.AddView(button);
            }
            this.SetContentView(this.layout);
        }

        public Android.Widget.Button GetButton(int whichButton) => this.buttons.TryGetValue(whichButton, out var button) ? button : null;

        public ListView ListView => this.listView;

        public void SetTitle(Java.Lang.ICharSequence title) => this.SetTitleText(title?.ToString());

        public new void SetTitle(string title) => this.SetTitleText(title);

        public void SetMessage(string message)
        {
            this.messageView.Text = message ?? string.Empty;
            this.messageView.Visibility = message == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetView(Android.Views.View view)
        {
            this.customPanel.RemoveAllViews();
            this.customPanel.AddView(view);
            this.customPanel.Visibility = ViewStates.Visible;
        }

        private void SetTitleText(string title)
        {
            this.titleView.Text = title ?? string.Empty;
            this.titleView.Visibility = title == null ? ViewStates.Gone : ViewStates.Visible;
        }

        internal void SetButton(int which, string text, Action<IDialogInterface, int> handler)
        {
            var button = this.buttons[which];
            button.Text = text;
            button.Visibility = ViewStates.Visible;
            button.Click += (_, _) =>
            {
                handler?.Invoke(this, which);
                this.Dismiss();
            };
        }

        internal void SetItems(string[] items, int checkedItem, bool dismissOnClick, Action<IDialogInterface, int> handler)
        {
            this.listView.Visibility = ViewStates.Visible;
            this.listView.SetItems(items, checkedItem, position =>
            {
                handler?.Invoke(this, position);
                if (dismissOnClick)
                {
                    this.Dismiss();
                }
            });
        }

        public class Builder : Java.Lang.Object
        {
            private readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

            private bool cancelable = true;

            public Builder(Context context) : this(context, 0)
            {
            }

            /// <summary>
            /// The theme id is ignored and Create always builds with theme 0, whereas AndroidX
            /// styles the dialog with the given theme.
            /// </summary>
            public Builder(Context context, int themeResId)
            {
                this.Context = context;
            }

            public Context Context { get; }

            private Builder Step(Action<AlertDialog> step)
            {
                this.steps.Add(step);
                return this;
            }

            public Builder SetTitle(string title) => this.Step(d => d.SetTitle(title));

            public Builder SetTitle(int titleId) => this.SetTitle(this.Context.Resources.GetString(titleId));

            public Builder SetTitle(Java.Lang.ICharSequence title) => this.SetTitle(title?.ToString());

            public Builder SetMessage(string message) => this.Step(d => d.SetMessage(message));

            public Builder SetMessage(int messageId) => this.SetMessage(this.Context.Resources.GetString(messageId));

            public Builder SetMessage(Java.Lang.ICharSequence message) => this.SetMessage(message?.ToString());

            /// <summary>
            /// Both SetIcon overloads drop the icon; AndroidX shows it beside the title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;

            public Builder SetIcon(Drawable icon) => this;

            public Builder SetView(Android.Views.View view) => this.Step(d => d.SetView(view));

            public Builder SetView(int layoutResId) => this.Step(d => d.SetView(LayoutInflater.From(this.Context).Inflate(layoutResId, null, false)));

            public Builder SetCancelable(bool cancelable)
            {
                this.cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this.Step(d => d.SetButton((int)DialogButtonType.Positive, text, (dialog, which) => handler?.Invoke(dialog, new DialogClickEventArgs(which))));

            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => this.Step(d => d.SetButton((int)DialogButtonType.Positive, text, (dialog, which) => listener?.OnClick(dialog, which)));

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => this.SetPositiveButton(this.Context.Resources.GetString(textId), handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this.Step(d => d.SetButton((int)DialogButtonType.Negative, text, (dialog, which) => handler?.Invoke(dialog, new DialogClickEventArgs(which))));

            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => this.Step(d => d.SetButton((int)DialogButtonType.Negative, text, (dialog, which) => listener?.OnClick(dialog, which)));

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => this.SetNegativeButton(this.Context.Resources.GetString(textId), handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => this.Step(d => d.SetButton((int)DialogButtonType.Neutral, text, (dialog, which) => handler?.Invoke(dialog, new DialogClickEventArgs(which))));

            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => this.Step(d => d.SetButton((int)DialogButtonType.Neutral, text, (dialog, which) => listener?.OnClick(dialog, which)));

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => this.Step(d => d.SetItems(items, -1, true, (dialog, which) => handler?.Invoke(dialog, new DialogClickEventArgs(which))));

            public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener) => this.Step(d => d.SetItems(items, -1, true, (dialog, which) => listener?.OnClick(dialog, which)));

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) => this.Step(d => d.SetItems(items, checkedItem, false, (dialog, which) => handler?.Invoke(dialog, new DialogClickEventArgs(which))));

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, IDialogInterfaceOnClickListener listener) => this.Step(d => d.SetItems(items, checkedItem, false, (dialog, which) => listener?.OnClick(dialog, which)));

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => this.Step(d => d.SetOnDismissListener(listener));

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => this.Step(d => d.SetOnCancelListener(listener));

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(this.Context);
                dialog.SetCancelable(this.cancelable);
                foreach (var step in this.steps)
                {
                    step(dialog);
                }
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = this.Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Widget
{
    /// <summary>A plain list of text rows (the items of a choice dialog); the host taps row n with "item list n".</summary>
    public class ListView : ViewGroup
    {
        private Action<int> itemClicked;

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CheckedItemPosition { get; private set; } = -1;

        internal void SetItems(string[] items, int checkedItem, Action<int> clicked)
        {
            this.RemoveAllViews();
            this.CheckedItemPosition = checkedItem;
            this.itemClicked = clicked;
            for (var position = 0; position < items.Length; position++)
            {
                var index = position;
                // A checkedItem of -1 gives plain rows and no checked state here, whereas
                // AndroidX's single-choice list still shows radio buttons with none checked; plain
                // SetItems also passes -1 and gets plain rows, as on Android.
                var row = checkedItem >= 0 ? new RadioButton(this.Context) { Checked = index == checkedItem } : (TextView)new TextView(this.Context) { Clickable = true };
                row.Text = items[index];
                row.Click += (_, _) => this.PerformItemClick(index);
                // Rows are added as child views; Android's ListView is an AdapterView that gets
                // rows only through an adapter and throws on AddView.
                this.AddView(row);
            }
        }

        /// <summary>Rows made by an adapter (a drop-down's entries); a tap on row n is item click n.</summary>
        internal void SetRows(IEnumerable<View> rows, Action<int> clicked)
        {
            this.RemoveAllViews();
            this.itemClicked = clicked;
            var position = 0;
            foreach (var row in rows)
            {
                var index = position++;
                row.Click += (_, _) => this.PerformItemClick(index);
                this.AddView(row);
            }
        }

        public bool PerformItemClick(int position)
        {
            if (this.CheckedItemPosition >= 0)
            {
                this.CheckedItemPosition = position;
                for (var index = 0; index < this.ChildCount; index++)
                {
                    ((RadioButton)this.GetChildAt(index)).Checked = index == position;
                }
            }
            this.itemClicked?.Invoke(position);
            return true;
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        private readonly Android.Views.Menu menu = new Android.Views.Menu();

        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is LayoutAttributes attributes)
            {
                this.Title = attributes.GetString("title");
                this.SetNavigationIcon(attributes.GetResourceId("navigationIcon", "drawable"));
                var menuRes = attributes.GetResourceId("menu", "menu");
                if (menuRes != 0)
                {
                    this.InflateMenu(menuRes);
                }
            }
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                this.Handled = handled;
                this.Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public IMenu Menu => this.menu;

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public Drawable NavigationIcon { get; set; }

        public Drawable Logo { get; set; }

        public int TitleTextColor { get; private set; }

        public string NavigationContentDescription { get; set; }

        public void SetTitle(int resId) => this.Title = this.Resources.GetString(resId);

        public void SetTitleTextColor(Color color) => this.TitleTextColor = color;

        public void SetTitleTextColor(int color) => this.TitleTextColor = new Color(color);

        /// <summary>
        /// Ignores the color, as SetNavigationIconTint does; AndroidX applies both.
        /// </summary>
        public void SetSubtitleTextColor(Color color)
        {
        }

        public void SetNavigationIcon(int resId) => this.NavigationIcon = resId == 0 ? null : new ResourceDrawable(resId);

        public void SetNavigationIcon(Drawable icon) => this.NavigationIcon = icon;

        public void SetNavigationIconTint(int color)
        {
        }

        /// <summary>
        /// Each call adds another handler, so earlier listeners still run; AndroidX keeps only the
        /// last listener set.
        /// </summary>
        public void SetNavigationOnClickListener(Android.Views.View.IOnClickListener listener) => this.NavigationClick += (_, _) => listener.OnClick(this);

        public void InflateMenu(int resId)
        {
            new MenuInflater(this.Context).Inflate(resId, this.menu);
            foreach (var item in this.menu.Items.Where(i => i.ActionViewClass != null && i.ActionView == null))
            {
                var type = AndroidX.Fragment.App.FragmentFactory.FindType(item.ActionViewClass) ?? FindViewClass(item.ActionViewClass);
                if (type != null && typeof(Android.Views.View).IsAssignableFrom(type))
                {
                    item.SetActionView((Android.Views.View)Activator.CreateInstance(type, this.Context));
                }
                item.ActionViewExpandedChanged = this.ActionViewExpandedChanged;
            }
            this.menu.SetSelectionHandler(this.ItemSelected);
        }

        private static Type FindViewClass(string javaName) => AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType(javaName, false, true) ?? a.GetType("com." + javaName, false, true))
            .FirstOrDefault(t => t != null);

        private bool ItemSelected(IMenuItem item)
        {
            if (item.ActionView is SearchView searchView)
            {
                searchView.Iconified = false;
            }
            var args = new MenuItemClickEventArgs(true, item);
            this.MenuItemClick?.Invoke(this, args);
            return this.MenuItemClick != null && args.Handled;
        }

        /// <summary>An expanded action view (a search field) stands in the toolbar, with a collapse button.</summary>
        private void ActionViewExpandedChanged(Android.Views.MenuItem item)
        {
            if (item.IsActionViewExpanded)
            {
                (item.ActionView.Parent as ViewGroup)?.RemoveView(item.ActionView);
                this.AddView(item.ActionView);
            }
            else
            {
                this.RemoveView(item.ActionView);
            }
            if (item.ActionView is SearchView searchView)
            {
                searchView.Iconified = !item.IsActionViewExpanded;
            }
        }

        /// <summary>The expanded action view's item, whose collapse button shows while it is expanded.</summary>
        public IMenuItem ExpandedItem => this.menu.Items.FirstOrDefault(i => i.IsActionViewExpanded);

        /// <summary>What tapping the navigation (up/close) icon does, where one shows; while an action view is expanded, its collapse button.</summary>
        public bool PerformNavigationClick()
        {
            if (this.ExpandedItem != null)
            {
                this.ExpandedItem.CollapseActionView();
                return true;
            }
            if (this.NavigationClick == null || this.NavigationIcon == null)
            {
                return false;
            }
            this.NavigationClick(this, new NavigationClickEventArgs());
            return true;
        }
    }

    /// <summary>A search field: the host types into it (query text change) and submits with "menu"/tap on its submit.</summary>
    public class SearchView : LinearLayout
    {
        private string query = string.Empty;

        public SearchView(Context context) : base(context)
        {
            LayoutInflater.From(context).Inflate(_Microsoft.Android.Resource.Designer.ResourceConstant.Layout.abc_search_view, this, true);
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.From(context).Inflate(_Microsoft.Android.Resource.Designer.ResourceConstant.Layout.abc_search_view, this, true);
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                this.Handled = handled;
                this.NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                this.Handled = handled;
                this.Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }

        public class SuggestionClickEventArgs : EventArgs
        {
            public SuggestionClickEventArgs(bool handled, int position)
            {
                this.Handled = handled;
                this.Position = position;
            }

            public bool Handled { get; set; }

            public int Position { get; }
        }

        public class SuggestionSelectEventArgs : EventArgs
        {
            public SuggestionSelectEventArgs(bool handled, int position)
            {
                this.Handled = handled;
                this.Position = position;
            }

            public bool Handled { get; set; }

            public int Position { get; }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public event EventHandler<SuggestionClickEventArgs> SuggestionClick;

        public event EventHandler<SuggestionSelectEventArgs> SuggestionSelect;

        public event EventHandler Close;

        public string Query => this.query;

        public string QueryHint { get; set; }

        public int MaxWidth { get; set; }

        /// <summary>
        /// Only stored: setting it doesn't expand, collapse or focus the field as AndroidX's
        /// SetIconified does.
        /// </summary>
        public bool Iconified { get; set; } = true;

        public bool SubmitButtonEnabled { get; set; }

        private AndroidX.CursorAdapter.Widget.CursorAdapter suggestionsAdapter;

        private ListView suggestionsList;

        /// <summary>The suggestions shown in the drop-down under the field (the platform's "list"), one row per cursor row.</summary>
        public AndroidX.CursorAdapter.Widget.CursorAdapter SuggestionsAdapter
        {
            get => this.suggestionsAdapter;
            set
            {
                if (this.suggestionsAdapter != null)
                {
                    this.suggestionsAdapter.Changed -= this.ShowSuggestions;
                }
                this.suggestionsAdapter = value;
                if (value != null)
                {
                    value.Changed += this.ShowSuggestions;
                }
                this.ShowSuggestions(this, EventArgs.Empty);
            }
        }

        private void ShowSuggestions(object sender, EventArgs e)
        {
            if (this.suggestionsList == null)
            {
                this.suggestionsList = new ListView(this.Context) { Id = Android.Resource.Id.List };
                this.AddView(this.suggestionsList);
            }
            var rows = Enumerable.Range(0, this.suggestionsAdapter?.Count ?? 0).Select(p => this.suggestionsAdapter.GetView(p, null, this.suggestionsList)).ToList();
            this.suggestionsList.SetRows(rows, this.PerformSuggestionClick);
            this.suggestionsList.Visibility = rows.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetIconifiedByDefault(bool iconified) => this.Iconified = iconified;

        /// <summary>
        /// Submits even an empty query; AndroidX's SetQuery submits only when submit is true and
        /// the text is not empty.
        /// </summary>
        public void SetQuery(string text, bool submit)
        {
            this.query = text ?? string.Empty;
            this.QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, this.query));
            if (submit)
            {
                this.Submit();
            }
        }

        public void Submit() => this.QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, this.query));

        public void PerformSuggestionClick(int position) => this.SuggestionClick?.Invoke(this, new SuggestionClickEventArgs(false, position));

        public void PerformClose() => this.Close?.Invoke(this, EventArgs.Empty);
    }

    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }

        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }

        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Android.Content.Res.ColorStateList SupportBackgroundTintList { get; set; }
    }
}

namespace AndroidX.CursorAdapter.Widget
{
    /// <summary>An adapter over a cursor: item n is the cursor moved to row n; the views it makes are bound from that row.</summary>
    public abstract class CursorAdapter : Java.Lang.Object, IListAdapter
    {
        /// <summary>
        /// The flags are ignored; in AndroidX they decide whether the adapter watches the cursor
        /// for content changes.
        /// </summary>
        protected CursorAdapter(Context context, Android.Database.ICursor c, int flags)
        {
            this.Context = context;
            this.Cursor = c;
        }

        internal event EventHandler Changed;

        public Context Context { get; }

        public Android.Database.ICursor Cursor { get; private set; }

        public int Count => this.Cursor?.Count ?? 0;

        public Java.Lang.Object GetItem(int position) => this.Cursor != null && this.Cursor.MoveToPosition(position) ? (Java.Lang.Object)this.Cursor : null;

        /// <summary>Takes the new cursor (the old one is closed on Android) and tells the views showing the adapter.</summary>
        public void ChangeCursor(Android.Database.ICursor cursor)
        {
            this.Cursor = cursor;
            this.Changed?.Invoke(this, EventArgs.Empty);
        }

        public View GetView(int position, View convertView, ViewGroup parent)
        {
            // Neither a null cursor nor a failed move is checked here; AndroidX's CursorAdapter
            // throws IllegalStateException in both cases.
            this.Cursor.MoveToPosition(position);
            var view = convertView ?? this.NewView(this.Context, this.Cursor, parent);
            this.BindView(view, this.Context, this.Cursor);
            return view;
        }

        public abstract View NewView(Context context, Android.Database.ICursor cursor, ViewGroup parent);

        public abstract void BindView(View view, Context context, Android.Database.ICursor cursor);
    }

    /// <summary>Rows inflated from a layout; each "from" column's string goes into the TextView of the matching "to" id.</summary>
    public class SimpleCursorAdapter : CursorAdapter
    {
        private readonly int layout;

        private readonly string[] from;

        private readonly int[] to;

        public SimpleCursorAdapter(Context context, int layout, Android.Database.ICursor c, string[] from, int[] to, int flags) : base(context, c, flags)
        {
            this.layout = layout;
            this.from = from;
            this.to = to;
        }

        public override View NewView(Context context, Android.Database.ICursor cursor, ViewGroup parent) => LayoutInflater.From(context).Inflate(this.layout, parent, false);

        /// <summary>
        /// Only TextViews are filled and other targets are skipped; AndroidX's SimpleCursorAdapter
        /// also sets ImageViews, honours a ViewBinder and throws IllegalStateException for any
        /// other bound view type.
        /// </summary>
        public override void BindView(View view, Context context, Android.Database.ICursor cursor)
        {
            for (var index = 0; index < this.to.Length; index++)
            {
                if (view.FindViewById(this.to[index]) is TextView textView)
                {
                    // The column index is looked up for every row; AndroidX looks the columns up
                    // once with GetColumnIndexOrThrow, so a missing column fails there.
                    textView.Text = cursor.GetString(cursor.GetColumnIndex(this.from[index])) ?? string.Empty;
                }
            }
        }
    }
}
