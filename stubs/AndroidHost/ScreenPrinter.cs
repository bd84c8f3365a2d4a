// Part of the start (stand-in for the device's screen): prints the windows on screen as text, one
// line per visible view that has an id, text, an image or a state, indented by nesting; list items
// are numbered, menus and tabs listed.
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public sealed class ScreenPrinter
    {
        private int printedIntents;

        public static string IdName(int id) => id <= 0 ? null : Android.Content.Res.Resources.NameOf(id) ?? Android.Resource.Id.NameOf(id);

        public static IEnumerable<View> VisibleViews(View view)
        {
            if (view.Visibility != ViewStates.Visible || view.Alpha <= 0f)
            {
                yield break;
            }
            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.SelectMany(VisibleViews))
                {
                    yield return child;
                }
            }
        }

        public string Print(Device device, bool consumeMessages)
        {
            var text = new StringBuilder();
            var top = device.TopActivity;
            var windows = device.Windows.ToList();
            foreach (var window in windows.Skip(top == null ? 0 : windows.IndexOf(top)))
            {
                if (window is not IWindowContent content)
                {
                    continue;
                }
                text.AppendLine(window is Activity activity ? "== " + activity.GetType().Name : "== dialog");
                this.PrintView(text, content.ContentView, 1);
            }
            foreach (var message in device.Messages.ToList())
            {
                text.AppendLine("-- message: " + message);
            }
            List<Android.Content.Intent> intents;
            lock (device.SentIntents)
            {
                intents = device.SentIntents.Skip(this.printedIntents).ToList();
            }
            foreach (var intent in intents)
            {
                text.AppendLine("-- to the system: " + intent);
            }
            if (consumeMessages)
            {
                device.Messages.Clear();
                this.printedIntents += intents.Count;
            }
            return text.ToString();
        }

        private void PrintView(StringBuilder text, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible || view.Alpha <= 0f)
            {
                return;
            }
            var description = Describe(view);
            if (description != null)
            {
                text.Append(' ', depth * 2).AppendLine(description);
                depth++;
            }
            switch (view)
            {
                case AndroidX.RecyclerView.Widget.RecyclerView list:
                    for (var position = 0; position < list.ChildCount; position++)
                    {
                        text.Append(' ', depth * 2).AppendLine("[" + position + "]");
                        this.PrintView(text, list.GetChildAt(position), depth + 1);
                    }
                    break;
                case ListView listView:
                    for (var position = 0; position < listView.ChildCount; position++)
                    {
                        text.Append(' ', depth * 2).Append("[" + position + "] ").AppendLine(Describe(listView.GetChildAt(position)) ?? string.Empty);
                    }
                    break;
                case AndroidX.AppCompat.Widget.SearchView search:
                    // Only its suggestions drop-down ("list"), one numbered row per suggestion.
                    foreach (var suggestions in search.Children.OfType<ListView>().Where(l => l.Visibility == ViewStates.Visible))
                    {
                        text.Append(' ', depth * 2).AppendLine(IdName(suggestions.Id) + "  suggestions");
                        for (var position = 0; position < suggestions.ChildCount; position++)
                        {
                            text.Append(' ', depth * 2 + 2).AppendLine("[" + position + "]");
                            this.PrintView(text, suggestions.GetChildAt(position), depth + 2);
                        }
                    }
                    break;
                case ViewGroup group:
                    foreach (var child in group.Children)
                    {
                        this.PrintView(text, child, depth);
                    }
                    break;
            }
        }

        /// <summary>One line for a view worth showing, or null.</summary>
        private static string Describe(View view)
        {
            var parts = new List<string>();
            var id = IdName(view.Id);
            switch (view)
            {
                case AndroidX.AppCompat.Widget.Toolbar toolbar:
                    parts.Add(Quote(toolbar.Title));
                    if (toolbar.ExpandedItem != null)
                    {
                        parts.Add("up: collapse " + IdName(toolbar.ExpandedItem.ItemId));
                    }
                    else if (toolbar.NavigationIcon != null)
                    {
                        parts.Add("up: " + toolbar.NavigationIcon.Describe());
                    }
                    parts.Add(Menu((Android.Views.Menu)toolbar.Menu));
                    break;
                case Google.Android.Material.Navigation.NavigationBarView navigation:
                    parts.Add(Menu((Android.Views.Menu)navigation.Menu, navigation.SelectedItemId));
                    break;
                case Google.Android.Material.Tabs.TabLayout tabs:
                    parts.Add("tabs: " + string.Join(" | ", tabs.Tabs.Select((t, i) => i + ":" + (t.IsSelected ? "*" : string.Empty) + t.Text)));
                    break;
                case AndroidX.AppCompat.Widget.SearchView search:
                    parts.Add("query " + Quote(search.Query));
                    if (!string.IsNullOrEmpty(search.QueryHint))
                    {
                        parts.Add("hint " + Quote(search.QueryHint));
                    }
                    break;
                case Google.Android.Material.TextField.TextInputLayout input:
                    if (input.Hint != null)
                    {
                        parts.Add("hint " + Quote(input.Hint));
                    }
                    if (input.Error != null)
                    {
                        parts.Add("error " + Quote(input.Error));
                    }
                    break;
                case CompoundButton compound:
                    parts.Add((compound.Checked ? "[x] " : "[ ] ") + Quote(compound.Text));
                    break;
                case EditText edit:
                    parts.Add(Quote(edit.Text));
                    if (string.IsNullOrEmpty(edit.Text) && edit.Hint != null)
                    {
                        parts.Add("hint " + Quote(edit.Hint));
                    }
                    break;
                case TextView textView:
                    if (!string.IsNullOrEmpty(textView.Text))
                    {
                        parts.Add(Quote(textView.Text));
                    }
                    else if (id == null)
                    {
                        return null;
                    }
                    break;
                case ImageView image:
                    if (image.Drawable != null)
                    {
                        parts.Add("image " + image.Drawable.Describe());
                    }
                    else if (id == null)
                    {
                        return null;
                    }
                    break;
                case AndroidX.RecyclerView.Widget.RecyclerView list:
                    parts.Add(list.ChildCount + " items");
                    break;
                case ProgressBar progress when id != null:
                    parts.Add(progress.Indeterminate ? "busy" : progress.Progress + "/" + progress.Max);
                    break;
                case Com.Google.Android.Exoplayer2.UI.PlayerView player when player.Player != null:
                    var exo = player.Player;
                    var cache = ((exo.MediaSource as Com.Google.Android.Exoplayer2.Source.DefaultMediaSourceFactory.Source)?.DataSourceFactory as Com.Google.Android.Exoplayer2.Upstream.Cache.CacheDataSource.Factory)?.Cache;
                    parts.Add((exo.IsPlaying ? "playing " : "paused ") + exo.CurrentMediaItem + (cache != null ? " from the cache in " + cache.CacheDir.Name : string.Empty) + " at " + exo.CurrentPosition / 1000 + "s" + (exo.Duration > 0 ? " of " + exo.Duration / 1000 + "s" : string.Empty));
                    break;
                default:
                    // A plain container or view shows only when it can be tapped or is loading.
                    if (id == null || !view.Clickable && !view.LongClickable && !IsLoading(view))
                    {
                        return null;
                    }
                    break;
            }
            if (IsLoading(view))
            {
                parts.Add("(loading)");
            }
            if (!view.Enabled)
            {
                parts.Add("(disabled)");
            }
            var type = view.GetType().Name;
            return (id ?? "-") + "  " + type + (parts.Count > 0 ? "  " + string.Join("  ", parts.Where(p => p.Length > 0)) : string.Empty);
        }

        public static bool IsLoading(View view) => view.GetType().GetProperty("IsLoading")?.GetValue(view) is true;

        private static string Menu(Android.Views.Menu menu, int selected = 0) =>
            menu.Items.Any(i => i.IsVisible)
                ? "menu: " + string.Join(", ", menu.Items.Where(i => i.IsVisible).Select(i => (i.ItemId == selected ? "*" : string.Empty) + IdName(i.ItemId) + (i.Title != null ? " " + Quote(i.Title) : string.Empty) + (i.IsEnabled ? string.Empty : " (disabled)")))
                : string.Empty;

        private static string Quote(string text) => "\"" + (text ?? string.Empty).Replace("\n", "\\n") + "\"";
    }
}
