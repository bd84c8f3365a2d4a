/*
 * Exercises the search screen against a started backend: suggestions while typing, submitted text
 * searches, the browse view shown for an empty query, the toolbar filter, and tile taps. Each test
 * reaches search from a signed-in main screen through `OpenSearch` and drives it with `Search`,
 * which types and then submits. `Search` exists because typing alone only fetches suggestions.
 * Checks are made mostly against the screen dump, so quoted strings match the way that dump
 * renders text. Some tests delay backend routes or change the seeded state to reach loading and
 * failure paths.
 */
using AndroidHost;
using VodServer;
using Xunit;
using Resource = PrileFen.App.Android.Common.Resource;

namespace PrileFen.Tests
{
    /// <summary>Search: suggestions, text search, the browse view with its filter shortcuts, the toolbar filter, tiles.</summary>
    public class SearchTests
    {
        [Fact]
        public void TypingSuggestsTitlesAndATappedSuggestionIsSearched()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();

            // Typing without submitting only asks for suggestions, and both titles containing
            // "nig" are listed.
            host.Type("item_search", "nig");
            host.WaitForText("list  suggestions");
            host.WaitForText("\"Night Sky\"");
            host.WaitForText("\"The Last Night Train\"");

            // Item 1 is the second suggestion, the train movie. Tapping it searches its full
            // title, which gives a single Movies part of one item.
            host.Item("list", 1);
            host.WaitForText("query \"The Last Night Train\"");
            host.WaitForText("\"Movies\"");
            host.WaitForText("RecyclerView  1 items");
            // Once the query is searched, the browse view's rows are gone.
            Assert.DoesNotContain("\"Trending movies\"", host.Screen());
        }

        [Fact]
        public void SubmittedTextShowsAPartPerKindAndNoHitTheEmptyLabel()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();

            // No title has all the words, so the search takes any of them
            Search(host, "light night award mira");
            host.WaitForText("\"People\"");
            var screen = host.Screen();
            var headers = new[] { "\"Movies\"", "\"Series\"", "\"Collections\"", "\"People\"" };
            // Sorting the headers by where they appear on screen must keep the given order, so the
            // parts appear as Movies, Series, Collections, People.
            Assert.Equal(headers.OrderBy(h => screen.IndexOf(h)), headers);
            foreach (var title in new[] { "The Last Night Train", "The Lighthouse Keeper", "Harbour Lights", "Award Winners", "Mira Holm" })
            {
                Assert.Contains("\"" + title + "\"", screen);
            }
            // The person tile shows initials in a monogram view.
            Assert.Contains("text_view_monogram  TextView  \"MH\"", screen);
            Assert.Contains("item_filter \"Filter\"", screen);

            Search(host, "xylophone");
            host.WaitForText("text_view_empty  TextView  \"No results\"");
            // The filter menu item only shows while there are results.
            Assert.DoesNotContain("item_filter", host.Screen());
        }

        [Fact]
        public void ASearchSubmittedWhileAnotherRunsShowsOnlyItsOwnResult()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();
            // Search requests are delayed so that the first search is still running when the
            // second is submitted.
            backend.Slow("/search");

            Search(host, "light night award mira");
            host.Settle();
            Search(host, "xylophone");

            host.WaitForText("text_view_empty  TextView  \"No results\"");
            host.Settle();
            // The slower first search must not fill the list after the empty result of the second
            // one.
            Assert.Contains("RecyclerView  0 items", host.Screen());
        }

        [Fact]
        public void EmptyQueryBrowsesAndAShortcutOpensTheFilteredList()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();
            host.WaitForText("\"Browse by\"");
            host.WaitForText("\"Trending series\"");

            // Genre (third shortcut): the genres of the catalogue, Thriller the last
            host.Item("recycler_view", "0/2");
            host.WaitForText("\"Genre\"");
            host.WaitForText("\"Thriller\"");
            // Index 6 is the seventh genre, which is Thriller, the last in the list.
            host.Item("list", 6);
            host.WaitForText("\"Filter\"  up:");
            host.WaitForText("\"The Last Night Train\"");
            host.WaitForText("RecyclerView  1 items");

            // Back to the search; a text search, then a query of blanks browses again
            host.Back();
            host.WaitForText("\"Browse by\"");
            Search(host, "light");
            host.WaitForText("\"Series\"");
            // A query made only of blanks counts as empty and brings the browse view back.
            host.Type("item_search", "   ");
            host.WaitForText("\"Browse by\"");
            host.WaitForText("\"Trending movies\"");
        }

        [Fact]
        public void ToolbarFilterRefinesTheResults()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();
            Search(host, "the");
            host.WaitForText("\"The Quiet Forest\"");

            host.Menu("item_filter");
            // The facets of the results: rows 6-12 the genres, Drama at 9
            host.WaitForText("[ ] \"Drama\"");
            // Rows 6 to 12 are the genre facets, and row 9 is Drama, which should toggle to
            // checked.
            host.Item("recycler_view", 9);
            host.WaitForText("[x] \"Drama\"");
            host.Tap("button_apply");
            host.WaitForText("\"The Lighthouse Keeper\"");
            // The screen dump is passed as the failure message so a timeout shows what was left.
            Assert.True(host.WaitFor(() => !host.Screen().Contains("\"The Quiet Forest\"")), host.Screen());
            host.WaitForText("item_filter \"Filter\"");
        }

        [Fact]
        public void TilesOpenDetailsAndTheContextMenu()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();
            Search(host, "lighthouse mira");
            host.WaitForText("\"Mira Holm\"");

            // "0/0" is the first tile of the first part, the movie, and a tap opens its details.
            host.Item("recycler_view", "0/0");
            host.WaitForText("\"The Lighthouse Keeper\"");
            Assert.Equal(Resource.Id.fragment_movie, host.RootNavigation().CurrentDestination.Id);
            host.Back();
            host.WaitForText("\"Mira Holm\"");

            // A long press on a movie tile opens its context menu instead of navigating.
            host.Item("recycler_view", "0/0", longPress: true);
            host.WaitForText("Show details");
            host.Tap("linear_layout_add_to_watchlist");
            Assert.True(host.WaitFor(() => backend.Read(s => Anna(s).Watchlist.Any(e => e.Id == "m-lighthouse"))));

            // A person has no context menu; a tap opens the person
            host.Item("recycler_view", "1/0", longPress: true);
            host.Settle();
            Assert.DoesNotContain("Show details", host.Screen());
            host.Item("recycler_view", "1/0");
            Assert.True(host.WaitFor(() => host.RootNavigation().CurrentDestination.Id == Resource.Id.fragment_person));
        }

        [Fact]
        public void CollapsingTheSearchFieldLeavesTheScreen()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();

            // From a page: its toolbar's search, collapsed back to the page
            host.WaitForText("Visit the kids' corner");
            // Opens a page from the main screen. Its search is then expected to collapse back to
            // that page, not to the main screen.
            host.Tap("button_action");
            host.WaitForText("\"Visit the kids' corner\"  up:");
            host.Menu("item_search");
            host.WaitForText("\"Browse by\"");
            // Tapping the toolbar collapses the expanded search field, and the test expects that
            // to leave search.
            host.Tap("toolbar");
            host.WaitForText("\"Visit the kids' corner\"  up:");

            host.Back();
            host.WaitForText("New: The Last Night Train");
            host.Menu("item_search");
            host.WaitForText("\"Browse by\"");
            host.Tap("toolbar");
            host.WaitForText("New: The Last Night Train");
            Assert.Equal(Resource.Id.fragment_main, host.RootNavigation().CurrentDestination.Id);
        }

        [Fact]
        public void MissingTenantShowsTheUnavailablePanelAndTryAgainSearches()
        {
            using var backend = Backend.Start();
            var host = OpenSearch();
            // The seed list is changed through `backend.Read`, the same way the reads are done.
            var tenants = backend.State.Seed.Tenants;
            var tenant = backend.Read(_ => tenants.First(t => t.Id == "library-north"));
            backend.Read(_ => tenants.Remove(tenant));

            Search(host, "light");
            host.WaitForText("\"Service unavailable\"");

            // `List.Add` returns nothing, so the lambda returns `true` to give `Read` a value. The
            // tenant is back before Try again is tapped.
            backend.Read(_ => { tenants.Add(tenant); return true; });
            host.Tap("button_service_unavailable");
            host.WaitForText("\"Harbour Lights\"");
            // After a successful retry the unavailable panel is gone.
            Assert.Null(host.Find("linear_layout_service_unavailable"));
        }

        private static Host OpenSearch()
        {
            // Waiting for the trending rows means the browse view has loaded before a test types
            // anything.
            var host = new Host().SignedIn();
            host.Menu("item_search");
            host.WaitForText("\"Trending movies\"");
            return host;
        }

        private static void Search(Host host, string text)
        {
            host.Type("item_search", text);
            host.Submit("item_search");
        }

        /// <summary>
        /// Finds Anna by tenant id and full user name, inside a `Read` callback given the state.
        /// </summary>
        private static User Anna(VodState state) =>
            state.Seed.Tenants.First(t => t.Id == "library-north").Users.First(u => u.UserName == "anna@north.library.example");
    }
}
