using Android.OS;
using AndroidHost;
using PrileFen.App.Android.Common;
using PrileFen.App.Android.Common.Services;
using VodServer;
using Xunit;

namespace PrileFen.Tests
{
    /// <summary>Main shell and browsing: tabs, editorial pages, see-all lists, filter, pickers, text, deep links.</summary>
    public class BrowsingTests
    {
        [Fact]
        public void MainScreenShowsTheTenantsTabsAndSwitchesBetweenThem()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();

            // Landing page first, then the primary navigation of the seed; all three bottom items
            host.WaitForText("tabs: 0:*Start | 1:Kids | 2:Award winners | 3:Opening hours");
            host.WaitForText("menu: *item_home \"Home\", item_library \"Library\", item_downloads \"Downloads\"");
            host.WaitForText("New: The Last Night Train");

            host.Item("tab_layout_home", 1);
            host.WaitForText("Kids' corner");

            // A URL item opens a custom tab; the page stays
            host.Item("tab_layout_home", 3);
            host.Settle();
            Assert.Contains(host.Device.SentIntents, i => i.Data?.ToString() == "https://north.library.example/opening-hours");
            host.WaitForText("Kids' corner");

            // Library: its sections as tabs, sharing offered on the watchlist
            host.Menu("item_library");
            host.WaitForText("tabs: 0:*Watchlist | 1:Purchases | 2:Rentals");
            host.WaitForText("item_share \"Share\"");

            host.Menu("item_downloads");
            host.WaitForText("*item_downloads");
            Assert.Null(host.Find("tab_layout_library"));
        }

        [Fact]
        public void MainScreenOffersOnlyWhatTheTenantHas()
        {
            using var backend = Backend.Start();
            var tenant = backend.State.Seed.Tenants.First(t => t.Id == "library-north");
            tenant.Features.RemoveAll(f => f is "Watchlist" or "Purchases" or "Rentals");
            tenant.Navigation["primary"] = new System.Text.Json.Nodes.JsonArray();
            var host = new Host().SignedIn();

            // Only the landing page: no tab strip, the home item named after it; no library
            host.WaitForText("menu: *item_home \"Start\", item_downloads \"Downloads\"");
            host.WaitForText("New: The Last Night Train");
            Assert.Null(host.Find("tab_layout_home"));
        }

        [Fact]
        public void LandingPageShowsEveryPartKindOfTheSeed()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();

            foreach (var text in new[]
            {
                "New: The Last Night Train", "banner-night-train",               // banner
                "Highlights", "Every boat brings something back.",               // slider
                "Continue watching", "Low Tide",                                 // continue watching
                "Just added", "m-comet-CoverPortrait",                           // heading, portrait covers
                "My watchlist", "Award Winners",                                 // watchlist
                "Documentary",                                                   // genres
                "New in the kids' corner.", "Visit the kids' corner",            // info box
                "All films", "Summer of the Comet",                              // thumbnails
                "Drama and suspense", "m-night-train-CoverLandscape",            // landscape covers
                "playing http://127.0.0.1:5080/streams/m-lighthouse-trailer/", // video, playing in view
                "Watch the trailer.", "\"More\"",
                "Award winners", "Series", "Little Explorers",
            })
            {
                host.WaitForText(text);
            }
        }

        [Fact]
        public void PullToRefreshShowsWhatChangedOnTheBackend()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("Continue watching");

            // Everything watched so far is done with on another device
            Anna(backend).Progress.Clear();
            host.Refresh("recycler_view");

            Assert.True(host.WaitFor(() => !host.Screen().Contains("Continue watching")), host.Screen());
            host.WaitForText("New: The Last Night Train");
        }

        [Fact]
        public void ContextMenuOfATileChangesWatchlistAndContinueWatching()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("Every boat brings something back.");
            host.Settle();

            // Highlights (row 1), first tile: The Last Night Train
            host.Item("recycler_view", "1/0", longPress: true);
            host.WaitForText("Show details");
            host.Tap("linear_layout_add_to_watchlist");
            Assert.True(host.WaitFor(() => backend.Read(_ => Anna(backend).Watchlist.Any(e => e.Id == "m-night-train"))));
            host.WaitForText("\"The Last Night Train\"");

            // The same tile now offers the removal
            host.Item("recycler_view", "1/0", longPress: true);
            host.Tap("linear_layout_remove_from_watchlist");
            Assert.True(host.WaitFor(() => backend.Read(_ => Anna(backend).Watchlist.All(e => e.Id != "m-night-train"))));

            // Continue watching (row 2), first tile: The Lighthouse Keeper
            host.Item("recycler_view", "2/0", longPress: true);
            host.Tap("linear_layout_remove_from_continue_watching");
            Assert.True(host.WaitFor(() => backend.Read(_ => !Anna(backend).Progress["m-lighthouse"].InContinueWatching)));
            host.WaitForText("recycler_view  RecyclerView  1 items");
        }

        [Fact]
        public void CallToActionOpensItsPageAndBackReturns()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("Visit the kids' corner");

            host.Tap("button_action");
            host.WaitForText("\"Visit the kids' corner\"  up:");
            host.WaitForText("For the little ones");

            host.Back();
            host.WaitForText("New: The Last Night Train");

            // A page of the home tabs returns to the landing page on back
            host.Item("tab_layout_home", 1);
            host.WaitForText("Kids' corner");
            host.Back();
            host.WaitForText("tabs: 0:*Start");
            host.WaitForText("New: The Last Night Train");
        }

        [Fact]
        public void SeeAllListsTheItemsOfARowOrOfAGenre()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("All films");
            host.Settle();

            // The header of "All films", a row with a filter
            host.Tap("view_selection");
            host.WaitForText("\"All films\"  up:");
            host.WaitForText("item_filter \"Filter\", item_cast");
            foreach (var title in new[] { "Paper Kites", "Summer of the Comet", "The Last Night Train", "The Lighthouse Keeper", "The Quiet Forest", "Tin Bird" })
            {
                host.WaitForText("\"" + title + "\"");
            }
            host.Back();
            host.WaitForText("Documentary");

            // A genre of the genres row: Thriller
            host.Item("recycler_view", "6/2");
            host.WaitForText("\"Thriller\"  up:");
            host.WaitForText("RecyclerView  1 items");
            host.WaitForText("\"The Last Night Train\"");
        }

        [Fact]
        public void FilterAppliedReloadsTheListAndClosedIsDiscarded()
        {
            using var backend = Backend.Start();
            var host = OpenFilterOfAllFilms();

            // Rows of the seed's filter: 1-4 the orders (Z to A at 4), 12-18 the genres (Comedy at
            // 13, Drama at 15)
            host.Item("recycler_view", 4);
            host.Item("recycler_view", 13);
            host.WaitForText("[x] \"Comedy\"");
            host.Tap("button_apply");
            host.WaitForText("RecyclerView  2 items");
            var screen = host.Screen();
            Assert.DoesNotContain("\"Tin Bird\"", screen);
            Assert.True(screen.IndexOf("\"Summer of the Comet\"") < screen.IndexOf("\"Paper Kites\""), screen);

            // Drama ticked, then the filter closed without applying
            host.Menu("item_filter");
            host.WaitForText("\"Youth Film Council\"");
            host.Item("recycler_view", 15);
            host.WaitForText("[x] \"Drama\"");
            host.Tap("toolbar");
            host.WaitForText("\"All films\"  up:");
            host.WaitForText("RecyclerView  2 items");
            host.Menu("item_filter");
            host.WaitForText("[x] \"Comedy\"");
            host.WaitForText("[ ] \"Drama\"");
        }

        [Fact]
        public void FilterKeepsTheAgeRangeOrderedAndClearsAValue()
        {
            using var backend = Backend.Start();
            var host = OpenFilterOfAllFilms();

            // Entry n of an age drop-down is "n years" (entry 0: all)
            host.Item("auto_complete_text_view_maximum", 6);
            host.WaitForText("auto_complete_text_view_maximum  MaterialAutoCompleteTextView  \"6 years\"");
            host.Item("auto_complete_text_view_minimum", 12);
            host.WaitForText("auto_complete_text_view_maximum  MaterialAutoCompleteTextView  \"12 years\"");
            host.Item("auto_complete_text_view_maximum", 3);
            host.WaitForText("auto_complete_text_view_minimum  MaterialAutoCompleteTextView  \"3 years\"");

            // Production country (row 43) picked, then cleared with its remove button
            host.Item("recycler_view", 43);
            host.WaitForText("\"Country\"");
            host.Item("recycler_view", 2);
            host.WaitForText("\"Germany\"");
            host.Tap("button_remove");
            Assert.True(host.WaitFor(() => !host.Screen().Contains("\"Germany\"")));
        }

        [Fact]
        public void PickersSearchTheirListAndReturnThePick()
        {
            using var backend = Backend.Start();
            var host = OpenFilterOfAllFilms();

            // Audio language (row 21): a local search, case-insensitive
            host.Item("recycler_view", 21);
            host.WaitForText("\"German\"");
            host.Type("item_search", "FR");
            host.WaitForText("RecyclerView  1 items");
            host.Item("recycler_view", 0);
            host.WaitForText("\"Audio language\"");
            host.WaitForText("\"French\"");

            // Production country (row 43): a search with no hit leaves the list empty
            host.Item("recycler_view", 43);
            host.WaitForText("\"Germany\"");
            host.Type("item_search", "xyz");
            host.WaitForText("RecyclerView  0 items");
            host.Type("item_search", "aus");
            host.WaitForText("\"Austria\"");
            host.Item("recycler_view", 0);
            host.WaitForText("\"Production country\"");
            host.WaitForText("\"Austria\"");

            // Period (row 46): no search; back returns to the filter
            host.Item("recycler_view", 46);
            host.WaitForText("\"2020 - 2029\"");
            host.Back();
            host.WaitForText("\"Youth Film Council\"");
            host.Item("recycler_view", 46);
            host.WaitForText("\"2010 - 2019\"");
            host.Item("recycler_view", 0);
            host.WaitForText("\"Period\"");
            host.WaitForText("\"2010 - 2019\"");

            // Audio description (row 24) closed without a pick, then English picked for subtitles (row 27)
            host.Item("recycler_view", 24);
            host.WaitForText("\"English\"");
            host.Back();
            host.WaitForText("\"Youth Film Council\"");
            host.Item("recycler_view", 27);
            host.WaitForText("\"English\"");
            host.Type("item_search", "English");
            host.WaitForText("RecyclerView  1 items");
            host.Item("recycler_view", 0);
            host.WaitForText("\"Subtitles\"");
            var rows = (AndroidX.RecyclerView.Widget.RecyclerView)host.Find("recycler_view");
            string Row(int position) => ScreenPrinter.VisibleViews(rows.FindViewHolderForAdapterPosition(position).ItemView).OfType<Android.Widget.TextView>().First().Text;
            Assert.True(host.WaitFor(() => Row(27) == "English"), host.Screen());
            Assert.Equal("Not set", Row(24));
        }

        [Fact]
        public void LongSynopsisReadsInTheTextDialogUntilClosed()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-quiet-forest");

            // The synopsis is cut after a few lines, and "more" opens it whole.
            host.Tap("text_view_more");
            host.WaitForText("toolbar  MaterialToolbar  \"The Quiet Forest\"  up: @drawable/abc_ic_clear_material");
            host.WaitForText("the forest starts again around the gap it leaves behind.\"");

            host.Tap("toolbar");
            Assert.True(host.WaitFor(() => !host.Screen().Contains("== dialog")), host.Screen());
            host.WaitForView("text_view_more");
        }

        [Fact]
        public void LinkToAPageOpensItAndAnUnknownLinkShowsTheMainScreen()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("New: The Last Night Train");

            // By the page's URI id
            host.Open("https://north.library.example/pages/kids-corner");
            host.WaitForText("up: @drawable/abc_ic_ab_back_material");
            host.WaitForText("Kids' corner");
            host.Back();
            host.WaitForText("tabs: 0:*Start");
            host.WaitForText("New: The Last Night Train");

            // Neither an unknown link nor the home page's own link is a link to a target
            foreach (var link in new[] { "https://north.library.example/nothing/here", "https://north.library.example/pages/home" })
            {
                host.Open(link);
                host.WaitForText("tabs: 0:*Start");
                host.WaitForText("New: The Last Night Train");
            }

            // A page the tenant does not have is an empty page, not an error
            host.Open("https://north.library.example/pages/missing");
            host.WaitForText("up: @drawable/abc_ic_ab_back_material");
            host.WaitForText("RecyclerView  0 items");
            Assert.Null(host.Find("button1"));
        }

        [Fact]
        public void TileAndLinkOpenTheirDetails()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();
            host.WaitForText("Every boat brings something back.");
            host.Settle();

            // Highlights (row 1), first tile: The Last Night Train
            host.Item("recycler_view", "1/0");
            host.WaitForText("text_view_title  TextView  \"The Last Night Train\"");
            host.WaitForView("button_play");
            host.Back();
            host.WaitForText("tabs: 0:*Start");

            // A link to a movie by its URI id
            host.Open("https://north.library.example/movies/the-lighthouse-keeper");
            host.WaitForText("text_view_title  TextView  \"The Lighthouse Keeper\"");
            host.WaitForView("button_play");
        }

        /// <summary>Signed in, the see-all list of "All films" with its filter open.</summary>
        private static Host OpenFilterOfAllFilms()
        {
            var host = new Host().SignedIn();
            host.WaitForText("All films");
            host.Settle();
            host.Tap("view_selection");
            host.WaitForText("\"Tin Bird\"");
            host.Menu("item_filter");
            host.WaitForText("\"Youth Film Council\"");
            return host;
        }

        private static User Anna(Backend backend) =>
            backend.State.Seed.Tenants.First(t => t.Id == "library-north").Users.First(u => u.UserName == "anna@north.library.example");
    }
}
