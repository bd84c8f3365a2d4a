/*
 * Checks the library screens of the signed-in app against a started backend, mostly by reading the
 * host's screen dump. Tests seed or edit the backend's data, then either open the library through
 * OpenLibrary or open the main screen. They then wait for titles, tab strings, toolbar lines and
 * dialog texts. WaitForTitles parses outer-title text views from the dump, in order.
 * ChooseInAppSettings walks the profile settings through OpenRow and backs out to the main screen.
 * A private lookup returns the default seed user, so tests can change that user's data directly
 * before or during a run.
 */
using System.Text.RegularExpressions;
using Android.Widget;
using AndroidHost;
using AndroidX.RecyclerView.Widget;
using VodServer;
using Xunit;

namespace PrileFen.Tests
{
    /// <summary>The library: watchlist, its sharing, purchases and rentals; continue watching on the home page.</summary>
    public class LibraryTabsTests
    {
        /// <summary>
        /// The watchlist lists its three titles alphabetically.
        /// </summary>
        [Fact]
        public void WatchlistListsItsItemsByTitleAndOpensTheirDetails()
        {
            using var backend = Backend.Start();
            var host = OpenLibrary();

            WaitForTitles(host, "Award Winners", "Harbour Lights", "The Lighthouse Keeper");
            host.Item("recycler_view", 2);
            host.WaitForText("Mira Holm");
            // Row 2 opens its details screen, which has no library tab layout.
            Assert.Null(host.Find("tab_layout_library"));

            // Back in the library, which the bottom navigation shows; home is a tap away
            host.Back();
            // The asterisk marks Library as the selected item after going back.
            host.WaitForText("menu: item_home \"Home\", *item_library \"Library\"");
            host.Menu("item_home");
            host.WaitForText("tabs: 0:*Start");
        }

        [Fact]
        public void WatchlistSelectionCountsTogglesAndRemovesTheSelectedItems()
        {
            using var backend = Backend.Start();
            var host = OpenLibrary();
            WaitForTitles(host, "Award Winners", "Harbour Lights", "The Lighthouse Keeper");

            // A long press starts selecting with that item; taps toggle items
            host.Item("recycler_view", 0, longPress: true);
            // The whole toolbar line is compared: a selection count title, a back arrow, and only
            // the remove action.
            host.WaitForText("toolbar  MaterialToolbar  \"1 selected\"  up: @drawable/abc_ic_ab_back_material  menu: item_remove \"Remove\"");
            host.Item("recycler_view", 2);
            host.WaitForText("\"2 selected\"");
            host.Item("recycler_view", 2);
            // Tapping the same row again takes it out of the selection.
            host.WaitForText("\"1 selected\"");

            // The back arrow ends selecting: nothing removed, sharing offered again
            host.Tap("toolbar");
            host.WaitForText("menu: item_share \"Share\"");
            // No row may still show as checked once selecting has ended.
            Assert.DoesNotContain("[x]", host.Screen());
            // (the tenant's logo comes back into the toolbar)
            host.Settle();

            // Award Winners and The Lighthouse Keeper selected; the collection is removed on another
            // device meanwhile, which the removal passes over without a word
            host.Item("recycler_view", 0, longPress: true);
            host.Item("recycler_view", 2);
            host.WaitForText("\"2 selected\"");
            // Removed from the backend before the app's remove request, so the request names an
            // item the backend no longer has.
            backend.Read(_ => Anna(backend).Watchlist.RemoveAll(e => e.Id == "c-award-winners"));
            host.Menu("item_remove");

            WaitForTitles(host, "Harbour Lights");
            Assert.Equal(new[] { "s-harbour" }, backend.Read(_ => Anna(backend).Watchlist.Select(e => e.Id).ToArray()));
            // Only the series remains, and no error dialog with a button1 appeared.
            Assert.Null(host.Find("button1"));
        }

        [Fact]
        public void ShareWatchlistCreatesCopiesSharesAndEndsItsLink()
        {
            using var backend = Backend.Start();
            var host = OpenLibrary();
            host.WaitForText("\"Harbour Lights\"");

            host.Menu("item_share");
            // Before a link exists, only the create button shows, with no share button.
            host.WaitForText("button_update_publishing_state  MaterialButton  \"Create link\"");
            Assert.Null(host.Find("button_share"));
            host.Tap("button_update_publishing_state");
            host.WaitForText("\"End sharing\"");
            // The link is built from the id the backend assigned when the link was created.
            var link = "https://north.library.example/watchlist/" + backend.Read(_ => Anna(backend).PublicWatchlistId);
            host.WaitForText("text_input_edit_text_public_uri  TextInputEditText  \"" + link + "\"");

            host.Tap("view_copy_target");
            host.WaitForText("-- message: Copied to the clipboard.");
            // Copying puts the same link on the device clipboard and shows a message.
            Assert.Equal(link, host.Device.Clipboard);
            host.Tap("button_share");
            var chooser = host.Device.SentIntents.Last();
            Assert.Equal("android.intent.action.CHOOSER", chooser.Action);
            var send = (Android.Content.Intent)chooser.Extras.GetParcelable("android.intent.extra.INTENT");
            // Sharing sends a chooser that wraps a plain-text SEND intent carrying the link.
            Assert.Equal(("android.intent.action.SEND", "text/plain", link), (send.Action, send.Type, send.GetStringExtra("android.intent.extra.TEXT")));

            // Closed and opened again, the dialog shows the link the backend keeps; then it ends
            host.Tap("toolbar");
            // The dialog is gone once its coordinator layout is no longer found.
            Assert.True(host.WaitFor(() => host.Find("coordinator_layout") == null), host.Screen());
            host.Menu("item_share");
            host.WaitForText("\"" + link + "\"");
            host.Tap("button_update_publishing_state");
            host.WaitForText("\"Create link\"");
            // Ending sharing clears the backend's id and removes the link field from the dialog.
            Assert.Null(backend.Read(_ => Anna(backend).PublicWatchlistId));
            Assert.Null(host.Find("text_input_edit_text_public_uri"));
        }

        [Fact]
        public void PurchasesAndRentalsListTheirVideosNewestFirstWithTheRentalsEnd()
        {
            using var backend = Backend.Start();
            // A purchase date of a day ago puts this movie ahead of Arrival in the newest-first
            // list.
            Anna(backend).Purchases.First(p => p.Video == "m-lighthouse").PurchaseDate = DateTime.UtcNow.AddDays(-1);
            var host = OpenLibrary();

            host.Item("tab_layout_library", 1);
            WaitForTitles(host, "The Lighthouse Keeper", "Arrival");

            // The active rental (started 5 hours ago for 48 hours) shows when it ends; the expired one is listed
            host.Item("tab_layout_library", 2);
            WaitForTitles(host, "The Last Night Train", "Paper Kites");
            host.WaitForText("text_view_indicator_title  TextView  \"Rental ends in 43 hours\"");
            // 43 hours is the 48 hour period less the 5 hours since the rental started.
            host.WaitForText("text_view_indicator_subtitle  TextView  \"43 hours\"");

            // Long press: the context menu puts the movie on the watchlist; a tap opens it
            host.Item("recycler_view", 0, longPress: true);
            host.WaitForText("\"Show details\"");
            host.Tap("linear_layout_add_to_watchlist");
            // Polls the backend, since the watchlist add is sent in the background.
            Assert.True(host.WaitFor(() => backend.Read(_ => Anna(backend).Watchlist.Any(e => e.Id == "m-night-train"))));
            host.Item("recycler_view", 0);
            // A plain tap opens the movie's details, recognised by text only that screen shows.
            host.WaitForText("Le dernier train de nuit");
        }

        [Fact]
        public void AppSettingsOrderTheLibraryListsAndLeaveOutExpiredRentals()
        {
            using var backend = Backend.Start();
            Anna(backend).Purchases.First(p => p.Video == "m-lighthouse").PurchaseDate = DateTime.UtcNow.AddDays(-1);
            var host = new Host().SignedIn();
            host.WaitForText("New: The Last Night Train");

            // Each pair is a setting's row text and the index of the option chosen in its list.
            ChooseInAppSettings(host, ("Sort watchlist by", 1), ("Sort purchases by", 0), ("Sort rentals by", 0));
            host.Menu("item_library");
            // With these choices the watchlist is no longer alphabetical, purchases list Arrival
            // first, and rentals list Paper Kites before the active rental.
            WaitForTitles(host, "The Lighthouse Keeper", "Harbour Lights", "Award Winners");
            host.Item("tab_layout_library", 1);
            WaitForTitles(host, "Arrival", "The Lighthouse Keeper");
            host.Item("tab_layout_library", 2);
            WaitForTitles(host, "Paper Kites", "The Last Night Train");

            // A list already shown takes a changed setting when pulled to refresh
            ChooseInAppSettings(host, ("Show expired rentals", 0));
            // Option 0 hides expired rentals, but the shown list changes only after the refresh.
            host.Refresh("recycler_view");
            WaitForTitles(host, "The Last Night Train");
        }

        [Fact]
        public void EmptyLibraryListsSayTheyAreEmpty()
        {
            using var backend = Backend.Start();
            var anna = Anna(backend);
            anna.Watchlist.Clear();
            anna.Purchases.Clear();
            // Cleared before OpenLibrary, so the first load of each tab already finds empty lists.
            anna.Rentals.Clear();
            var host = OpenLibrary();

            host.WaitForText("text_view_empty  TextView  \"Nothing on your watchlist yet.\"");
            host.Item("tab_layout_library", 1);
            host.WaitForText("text_view_empty  TextView  \"You have not bought any videos yet.\"");
            host.Item("tab_layout_library", 2);
            // Each tab shows its own empty text.
            host.WaitForText("text_view_empty  TextView  \"You have no rentals.\"");
        }

        [Fact]
        public void ListWhoseLoadIsRefusedOffersToTryAgain()
        {
            using var backend = Backend.Start();
            var host = OpenLibrary();
            host.WaitForText("\"Harbour Lights\"");

            // The tenant stops offering purchases after the main screen was built
            var features = backend.State.Seed.Tenants.First(t => t.Id == "library-north").Features;
            // Changed through backend.Read while the app runs, so the Purchases tab already built
            // stays, and only its load is refused.
            backend.Read(_ => features.Remove("Purchases"));
            host.Item("tab_layout_library", 1);
            host.WaitForText("text_view_service_unavailable  TextView  \"Service unavailable\"");
            // A refused load shows the unavailable view instead of the empty text.
            Assert.Null(host.Find("text_view_empty"));

            backend.Read(_ => { features.Add("Purchases"); return true; });
            host.Tap("button_service_unavailable");
            // After the feature is restored, the retry button reloads the list and the unavailable
            // view goes away.
            WaitForTitles(host, "Arrival", "The Lighthouse Keeper");
            Assert.Null(host.Find("linear_layout_service_unavailable"));
        }

        [Fact]
        public void LibraryTabsAreTheSectionsTheTenantHas()
        {
            using var backend = Backend.Start();
            // Changed before the app starts, so the tabs are built without Purchases and Rentals
            // moves to index 1.
            backend.State.Seed.Tenants.First(t => t.Id == "library-north").Features.Remove("Purchases");
            var host = new Host().SignedIn();
            host.WaitForText("New: The Last Night Train");

            host.Menu("item_library");
            host.WaitForText("tabs: 0:*Watchlist | 1:Rentals");
            host.Item("tab_layout_library", 1);
            host.WaitForText("tabs: 0:Watchlist | 1:*Rentals");
            WaitForTitles(host, "The Last Night Train", "Paper Kites");
        }

        [Fact]
        public void ContinueWatchingRemovesAWholeSeries()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("Continue watching");
            host.Settle();

            // Continue watching (row 2): The Lighthouse Keeper, then the episode to go on with in Harbour Lights
            host.Item("recycler_view", "2/1", longPress: true);
            host.Tap("linear_layout_remove_from_continue_watching");
            // Every progress entry of the series' episodes must leave continue watching, not only
            // the episode that was shown.
            Assert.True(host.WaitFor(() => backend.Read(_ => !Anna(backend).Progress.Any(p => p.Key.StartsWith("e-harbour") && p.Value.InContinueWatching))));
            host.WaitForText("recycler_view  RecyclerView  1 items");
            // The movie in the same row keeps its place.
            Assert.True(backend.Read(_ => Anna(backend).Progress["m-lighthouse"].InContinueWatching));
        }

        /// <summary>Signed in, the library of the bottom navigation open (its first tab: the watchlist).</summary>
        private static Host OpenLibrary()
        {
            var host = new Host().SignedIn();
            // Waiting for a home page text makes sure the main screen has loaded before switching
            // tabs.
            host.WaitForText("New: The Last Night Train");
            host.Menu("item_library");
            host.WaitForText("tabs: 0:*Watchlist | 1:Purchases | 2:Rentals");
            return host;
        }

        /// <summary>Waits until the list shows these titles, in this order.</summary>
        private static void WaitForTitles(Host host, params string[] titles)
        {
            // Holds the last read, so the failure message lists what was on screen when the wait
            // ended.
            string[] shown = null;
            var done = host.WaitFor(() =>
            {
                // Collects every outer title in dump order, so both missing titles and a wrong
                // order fail the comparison.
                shown = Regex.Matches(host.Screen(), "text_view_outer_title  TextView  \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();
                return shown.SequenceEqual(titles);
            });
            Assert.True(done, string.Join(", ", shown));
        }

        /// <summary>From the main screen: profile, app settings, option n of each setting, closed again.</summary>
        private static void ChooseInAppSettings(Host host, params (string Setting, int Option)[] choices)
        {
            host.Menu("item_profile");
            OpenRow(host, "App settings");
            foreach (var (setting, option) in choices)
            {
                OpenRow(host, setting);
                host.WaitForView("list");
                // The option is chosen by its position in the list, not by its text.
                host.Item("list", option);
                host.Settle();
            }
            // Backs out until the main screen's bottom navigation is back and no dialog is left in
            // the dump.
            while (host.Find("bottom_navigation_view") == null || host.Screen().Contains("== dialog"))
            {
                host.Back();
                host.Settle();
            }
        }

        private static void OpenRow(Host host, string text)
        {
            // Waits for the quoted text as the dump shows it, so the rows exist before positions
            // are scanned.
            host.WaitForText("\"" + text + "\"");
            var list = (RecyclerView)host.Find("recycler_view");
            var row = Enumerable.Range(0, list.GetAdapter().ItemCount)
                .First(i => ScreenPrinter.VisibleViews(list.FindViewHolderForAdapterPosition(i).ItemView).OfType<TextView>().Any(v => v.Text == text));
            host.Item("recycler_view", row);
        }

        /// <summary>
        /// Looks the user up in the tenant by exact user name, returning the seed's own object, so
        /// edits to it change the backend's data.
        /// </summary>
        private static User Anna(Backend backend) =>
            backend.State.Seed.Tenants.First(t => t.Id == "library-north").Users.First(u => u.UserName == "anna@north.library.example");
    }
}
