/*
 * Runs the app's video-on-demand service end to end against a local HTTP backend whose in-memory
 * state the tests both set up and inspect. Each test builds its own Backend through the field
 * initializer, and xUnit creates a new class instance for each test, so changes one test makes to
 * state, token lifetimes or page parts do not reach another. App boots a Host for a brand, takes
 * the VodService from the app's service container and optionally signs in. The static Run helpers
 * block on the async service calls, and Load and LoadAll poll lazy lists until their items arrive.
 * Assertions then compare the service's results with the seeded data and with what the backend
 * stored.
 */
using AndroidHost;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Search;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.VideoPurchases;
using PrileFen.App.Common.Services.Vod.VideoRentals;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Common.Services.Vod.Watchlist;
using Xunit;

namespace PrileFen.Tests
{
    /// <summary>The library's jobs, called on the VodService the app builds, over HTTP against the backend stand-in.</summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Default user for App; its sign-in password is derived from the part before the at sign.
        /// </summary>
        private const string Anna = "anna@north.library.example";

        /// <summary>
        /// Started when the test instance is constructed and released in Dispose, so every test
        /// talks to a backend of its own.
        /// </summary>
        private readonly Backend backend = Backend.Start();

        public void Dispose() => this.backend.Dispose();

        /// <summary>
        /// Searches users across all tenants of the seed, and First throws when no user has that
        /// name. Tests read the result after service calls to check what the backend recorded.
        /// </summary>
        private VodServer.User User(string name) => this.backend.State.Seed.Tenants.SelectMany(t => t.Users).First(u => u.UserName == name);

        /// <summary>Starts the brand's app on a fresh device and signs the user in (none: stays signed out).</summary>
        private static VodService App(string brand = "001", string user = Anna)
        {
            // A new Host per call, so each App is a separate device with its own service
            // container; the television test relies on this to run a phone and a TV side by side.
            var host = new Host();
            host.Start(brand);
            // The welcome screen, whether or not the first-run intro has opened over it yet.
            host.WaitForText("button_proceed");
            // The cast throws InvalidCastException if the host's application is not an
            // AndroidApplication.
            var vod = ((AndroidApplication)host.Application).Services.Get<VodService>();
            // Passing null skips sign-in, which the tenant, sign-in and device tests need so they
            // can drive authentication themselves.
            if (user != null)
            {
                // The password is the user name up to the first at sign plus "-pass": a user "x@y"
                // signs in with "x-pass". Any result other than Success fails the test during
                // setup.
                Assert.Equal(BrowserlessSignInResult.Success, SignIn(vod, user, user.Split('@')[0] + "-pass"));
            }
            return vod;
        }

        /// <summary>
        /// Reads the offered sign-in methods first and always uses the first browserless one, so it
        /// cannot reach the card-number provider listed after it.
        /// </summary>
        private static BrowserlessSignInResult SignIn(VodService vod, string user, string password) =>
            Run(async () => await vod.Authentication.SignInAsync((await vod.Authentication.GetSignInAsync()).Browserless.First(), user, password));

        /// <summary>
        /// Task.Run keeps the awaited continuations off the test thread, so blocking here cannot
        /// deadlock on a captured context. GetAwaiter().GetResult() rethrows the task's own
        /// exception rather than an AggregateException.
        /// </summary>
        private static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// Same blocking wrapper for calls that return no value.
        /// </summary>
        private static void Run(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// ThrowsAny also accepts exceptions derived from ServiceException and fails the test if
        /// the call completes; the Kind it returns is what the tests compare.
        /// </summary>
        private static ServiceExceptionKind Fails(Func<Task> call) => Assert.ThrowsAny<ServiceException>(() => Run(call)).Kind;

        /// <summary>Loads the item at the index of a lazy list and waits for it (null when the list ends before).</summary>
        private static T Load<T>(LazyList<T> list, int index = 0) where T : class
        {
            // Load only starts the fetch, so the item has to be polled for afterwards.
            list.Load(index);
            // Stops as soon as the item is present or the list has turned out shorter than the
            // index, and gives up after 10 seconds; on timeout the indexer's current value,
            // possibly null, is returned.
            SpinWait.SpinUntil(() => list[index] != null || list.Count <= index, 10000);
            return list[index];
        }

        /// <summary>Loads every item, also those the list grows by while loading (as a page does).</summary>
        private static List<T> LoadAll<T>(LazyList<T> list) where T : class
        {
            var items = new List<T>();
            // Count is read again on every pass, so items appended during loading are included: a
            // list of 2 that grows to 3 while item 1 loads is walked to index 2.
            for (var i = 0; i < list.Count; i++)
            {
                items.Add(Load(list, i));
            }
            return items;
        }

        /// <summary>
        /// Used as a method group in Select calls, so every title comparison goes through
        /// ShortTitle.
        /// </summary>
        private static string Title(IContentItem item) => item.ShortTitle;

        // Tenant and tenant group

        [Fact]
        public void Brand001ReadsItsTenant()
        {
            // No user is signed in; the tenant is read before any sign-in.
            var vod = App(user: null);
            var tenant = Run(() => vod.GetTenantAsync());

            Assert.Equal(("library-north", "North City Library", "home"), (tenant.Id, tenant.PrimaryDisplayName, tenant.LandingPageId));
            Assert.Contains(Feature.Watchlist, tenant.Features);
        }

        [Fact]
        public void Brand002ListsSearchesAndSelectsTheTenantsOfItsGroup()
        {
            // Brand 002 starts signed out so a tenant can be picked first.
            var vod = App("002", null);

            Assert.True(vod.CanSelectTenant);
            Assert.Equal("Public Libraries", Run(() => vod.GetTenantGroupAsync()).DisplayName);
            // A null search term lists every tenant of the group, here 2; a term narrows them to
            // one.
            Assert.Equal(2, Run(() => vod.GetTenantsAsync(null)).Count());
            Assert.Equal("library-south", Assert.Single(Run(() => vod.GetTenantsAsync("county"))).Id);

            // The tenant is selected before sign-in, and the following sign-in and profile calls
            // go to the selected tenant.
            Run(() => vod.SelectTenantAsync("library-south"));
            Assert.Equal("South County Library", Run(() => vod.GetTenantAsync()).PrimaryDisplayName);
            // This user's password is passed explicitly rather than derived through App.
            Assert.Equal(BrowserlessSignInResult.Success, SignIn(vod, "tom", "tom-pass"));
            Assert.Equal("Tom Lind", Run(() => vod.Authentication.GetUserProfileAsync()).Name);
        }

        // Sign-in

        [Fact]
        public void SignInOffersTheTenantsMethods()
        {
            var vod = App(user: null);
            var signIn = Run(() => vod.Authentication.GetSignInAsync());

            // The order matters: SignIn always takes the first entry, and the card-number test
            // takes the last.
            Assert.Equal(new[] { "Library account", "City ID (card number)" }, signIn.Browserless.Select(b => b.DisplayName));
            Assert.Equal(PasswordKind.Pin, signIn.Browserless.Last().PasswordKind);
            Assert.Equal("City ID", Assert.Single(signIn.BrowserBased).DisplayName);
        }

        [Fact]
        public void BrowserlessSignInChecksPasswordAndLock()
        {
            var vod = App(user: null);

            // A wrong password and a locked account each leave the session signed out, as the next
            // two assertions check.
            Assert.Equal(BrowserlessSignInResult.Failure, SignIn(vod, Anna, "wrong"));
            Assert.Equal(BrowserlessSignInResult.Locked, SignIn(vod, "clara@north.library.example", "clara-pass"));
            Assert.False(Run(() => vod.Authentication.IsAuthenticatedAsync()));
            // An unauthenticated profile read surfaces as a ServiceException of kind
            // PermissionDenied.
            Assert.Equal(ServiceExceptionKind.PermissionDenied, Fails(() => vod.Authentication.GetUserProfileAsync()));

            Assert.Equal(BrowserlessSignInResult.Success, SignIn(vod, Anna, "anna-pass"));
            Assert.True(Run(() => vod.Authentication.IsAuthenticatedAsync()));
            Assert.Equal("Anna Weber", Run(() => vod.Authentication.GetUserProfileAsync()).Name);
        }

        [Fact]
        public void DelegatedProviderSignsInWithCardNumberAndPin()
        {
            var vod = App(user: null);

            // Last picks the card-number method, which the previous test showed to use a PIN as
            // its password.
            var cityId = Run(() => vod.Authentication.GetSignInAsync()).Browserless.Last();
            Assert.Equal(BrowserlessSignInResult.Success, Run(() => vod.Authentication.SignInAsync(cityId, "10002000", "4711")));
            Assert.Equal("Carl Brandt", Run(() => vod.Authentication.GetUserProfileAsync()).Name);
        }

        [Fact]
        public void AnAccessTokenNearItsEndIsRefreshed()
        {
            // Tokens shorter-lived than the client's refresh margin (300 s) are refreshed before each use.
            this.backend.State.Auth.AccessTokenLifetime = 200;
            // App signs in after the lifetime was lowered, so the token it receives already falls
            // inside the refresh margin.
            var vod = App();
            var state = this.backend.State;
            // ToList snapshots the keys before the dictionary is written to inside the loop.
            foreach (var token in state.AccessTokens.Keys.ToList())
            {
                // The with expression builds a copy of each grant whose expiry lies one second in
                // the past, so no stored token is valid any more.
                state.AccessTokens[token] = state.AccessTokens[token] with { Expires = DateTime.UtcNow.AddSeconds(-1) };
            }

            Assert.Equal("Anna Weber", Run(() => vod.Authentication.GetUserProfileAsync()).Name);
            // At least one grant expiring in the future shows that a new token was obtained during
            // the profile call.
            Assert.Contains(state.AccessTokens.Values, g => g.Expires > DateTime.UtcNow);
        }

        [Fact]
        public void TermsMustBeAcceptedBeforeTheFirstCall()
        {
            var vod = App(user: null);

            // The credentials are right, but sign-in stops short until the terms are accepted, and
            // the session is still not authenticated.
            Assert.Equal(BrowserlessSignInResult.AcceptTermsAndConditions, SignIn(vod, "david@north.library.example", "david-pass"));
            Assert.False(Run(() => vod.Authentication.IsAuthenticatedAsync()));

            // Accepting is allowed in that half-finished state and completes the sign-in, after
            // which the profile can be read.
            Run(() => vod.Authentication.AcceptTermsAndConditionsAsync());
            Assert.True(this.User("david@north.library.example").TermsAccepted);
            Assert.Equal("David Roth", Run(() => vod.Authentication.GetUserProfileAsync()).Name);
        }

        [Fact]
        public void SignOutForgetsTheSession()
        {
            var vod = App();

            // After sign-out any authenticated call, not only the profile read, fails with
            // PermissionDenied.
            Run(() => vod.Authentication.SignOutAsync());
            Assert.False(Run(() => vod.Authentication.IsAuthenticatedAsync()));
            Assert.Equal(ServiceExceptionKind.PermissionDenied, Fails(() => vod.GetNavigationAsync()));
        }

        // Browsing

        [Fact]
        public void NavigationListsTheTenantsTargets()
        {
            var vod = App();
            var navigation = Run(() => vod.GetNavigationAsync());

            Assert.Equal(new[] { "Kids", "Award winners", "Opening hours" }, navigation.Primary.Select(p => p.Title));
            // Primary targets name pages by their identifier or uri id; the last secondary entry
            // points to a person.
            Assert.Equal("kids", Assert.IsType<PageTarget>(navigation.Primary.First().Target).IdOrUriId);
            Assert.IsType<PersonTarget>(navigation.Secondary.Last().Target);
        }

        [Fact]
        public void PageLoadsItsPartsLazily()
        {
            var vod = App();
            // GetPageAsync returns the page with its parts still unloaded; LoadAll fetches them,
            // including any appended during loading.
            var page = Run(() => vod.Pages.GetPageAsync("home"));
            var parts = LoadAll(page.Parts);

            Assert.Equal("Home", page.Title);
            Assert.Contains(parts, p => p is BannerPagePart);
            Assert.Contains(parts, p => p is HeadingPagePart);
            Assert.Contains(parts, p => p is GenresPagePart);
            // Parts of the same type are told apart by title; the item list of each content part
            // is itself lazy and is loaded separately.
            var highlights = parts.OfType<ContentPagePart>().First(p => p.Title == "Highlights");
            Assert.Equal("The Last Night Train", Title(Load(highlights.ContentItems)));
            var watchlist = Assert.Single(parts.OfType<WatchlistPagePart>());
            Assert.Equal(3, LoadAll(watchlist.ContentItems).Count());
        }

        [Fact]
        public void AnEmptyFirstPartLeavesThePageToTheParts()
        {
            // Home starts with continue watching, which Ben has nothing in, and then an open-ended row.
            var parts = this.backend.State.Seed.Pages.First(p => (string)p["id"] == "home")["parts"]!.AsArray();
            // Indexes are removed from highest to lowest so each removal leaves the positions of
            // the remaining ones unchanged; ascending order would shift index 3 after removing 0.
            foreach (var index in new[] { 3, 1, 0 })
            {
                parts.RemoveAt(index);
            }
            var vod = App(user: "ben@north.library.example");
            var page = Run(() => vod.Pages.GetPageAsync("home"));
            // Subscribed before Load so the event cannot fire before the handler is attached; the
            // using disposes the event at the end of the test.
            using var settled = new ManualResetEventSlim();
            page.Parts.RangeLoaded += (_, _) => settled.Set();
            page.Parts.Load(0);

            // Wait returns false when no range has loaded within 10 seconds.
            Assert.True(settled.Wait(10000));
            // The first loaded part is a content row, so the empty part at the head of the page
            // does not show up first.
            Assert.IsType<ContentPagePart>(Load(page.Parts));
        }

        [Fact]
        public void ContentOfAPartCanBeShownAndFiltered()
        {
            var vod = App();
            var page = Run(() => vod.Pages.GetPageAsync("home"));
            var parts = LoadAll(page.Parts).OfType<ContentPagePart>().ToList();

            // "Drama and suspense" shows all its items (by title) on their own screen
            var content = Run(() => vod.Pages.GetContentAsync(parts.First(p => p.Title == "Drama and suspense").GetDescription()));
            var items = LoadAll(content.ContentItems);
            // The list mixes movies and series with seasons and episodes, so seasons and episodes
            // are excluded before comparing titles and counted on their own.
            Assert.Equal(new[] { "Harbour Lights", "The Last Night Train", "The Lighthouse Keeper" }, items.Where(i => i is not Episode and not Season).Select(Title));
            Assert.Equal(5, items.OfType<Episode>().Count());
            var filter = content.GetFilter();
            // A filter value has to come from the Available lists of that same filter.
            filter.ProductionCountry = filter.AvailableProductionCountries.First(c => c.Id == "FR");
            // FilterAsync returns a lazy list, which LoadAll fills before Single checks that
            // exactly one item matched.
            Assert.Equal("The Last Night Train", Title(Assert.Single(LoadAll(Run(() => vod.Pages.FilterAsync(filter))))));

            // "All films" is filtered in place
            filter = parts.First(p => p.Title == "All films").GetFilter();
            filter.Genres = filter.AvailableGenres.Where(g => g.Name == "Documentary").ToList();
            Assert.Equal("The Quiet Forest", Title(Assert.Single(LoadAll(Run(() => vod.Pages.FilterAsync(filter))))));
        }

        [Fact]
        public void SearchFindsSuggestsBrowsesAndFilters()
        {
            var vod = App();

            // Results are grouped into parts by kind, so the series is looked up in the Series
            // part.
            var result = Run(() => vod.Search.SearchAsync("harbour"));
            Assert.Contains(result.Parts, p => p.Kind == SearchResultsKind.Series && p.ContentItems.Any(i => Title(i) == "Harbour Lights"));
            // The second argument caps the number of suggestions at 5.
            Assert.Equal(new[] { "Harbour Lights" }, Run(() => vod.Search.SuggestAsync("harb", 5)));

            // Without a query the search returns browse parts such as trending movies, and these
            // carry a filter too.
            var browse = Run(() => vod.Search.SearchAsync());
            Assert.Equal("The Last Night Train", Title(browse.Parts.First(p => p.Kind == SearchResultsKind.TrendingMovies).ContentItems.First()));
            var filter = browse.GetFilter();
            filter.Genres = filter.AvailableGenres.Where(g => g.Name == "Animation").ToList();
            var parts = Run(() => vod.Search.FilterAsync(filter));
            // Items of all filtered parts are flattened in part order before their titles are
            // compared.
            Assert.Equal(new[] { "Tin Bird", "Little Explorers" }, parts.SelectMany(p => p.ContentItems).Select(Title));
        }

        [Fact]
        public void CollectionHasItemsAndSuggestions()
        {
            var vod = App();
            var collection = Run(() => vod.Collections.GetCollectionAsync("award-winners"));

            Assert.Equal("Award Winners", collection.Title);
            // Collection items are a plain sequence in a fixed order, while suggestions are a lazy
            // list that has to be loaded.
            Assert.Equal(new[] { "The Lighthouse Keeper", "The Last Night Train", "Harbour Lights" }, collection.ContentItems.Select(Title));
            Assert.NotNull(Load(collection.Suggestions));
        }

        [Fact]
        public void PersonListsParticipationsPerRole()
        {
            var vod = App();
            var person = Run(() => vod.Persons.GetPersonAsync("p-mira-holm"));

            Assert.Equal("Mira Holm", person.Name);
            // The first participation part is loaded, and its items form a further lazy list.
            var part = Load(person.ParticipationParts);
            Assert.Contains(LoadAll(part.ContentItems), i => Title(i) == "The Lighthouse Keeper");
        }

        // Details and playback addresses

        [Fact]
        public void MovieIsReadByItsUriId()
        {
            var vod = App();
            // The lookup uses the uri id, while the returned Id is the internal one asserted next.
            var movie = Run(() => vod.Videos.GetMovieAsync("the-lighthouse-keeper"));

            Assert.Equal(("m-lighthouse", "The Lighthouse Keeper", 2019), (movie.Id, movie.Title, movie.ReleaseYear));
            // The runtime is returned as a TimeSpan; 5520 seconds is 1 h 32 min.
            Assert.Equal(TimeSpan.FromSeconds(5520), movie.Runtime);
            Assert.True(movie.IsOnWatchlist);
            Assert.Equal("Making of", Assert.Single(movie.BonusVideos).Title);
            Assert.NotNull(Load(movie.Suggestions));
        }

        [Fact]
        public void EpisodesSeasonsAndSeriesOrder()
        {
            var vod = App();

            var episode = Run(() => vod.Videos.GetEpisodeAsync("harbour-lights-arrival"));
            Assert.Equal(("Arrival", 1, "Harbour Lights"), (episode.Title, episode.EpisodeNumber, episode.Season.Series.Title));
            // Anna finished episode 1 and is in episode 2
            Assert.Equal("e-harbour-1-2", Run(() => vod.Videos.GetCurrentEpisodeBySeasonAsync("se-harbour-1")).Id);
            Assert.Equal("e-harbour-1-2", Run(() => vod.Videos.GetCurrentEpisodeBySeriesAsync("s-harbour")).Id);
            // Episode 1-3 is the last of season 1's three episodes, so the next one by series
            // crosses into season 2.
            Assert.Equal("e-harbour-2-1", Run(() => vod.Videos.GetNextEpisodeBySeriesAsync("s-harbour", "e-harbour-1-3")).Id);
            // The last episode of the series has no successor, and the result is null rather than
            // an exception.
            Assert.Null(Run(() => vod.Videos.GetNextEpisodeBySeriesAsync("s-harbour", "e-harbour-2-2")));
            Assert.Equal(new[] { 1, 2 }, Run(() => vod.Seasons.GetSeasonsBySeriesAsync("s-harbour")).Select(s => s.SeasonNumber));
            var season = Run(() => vod.Seasons.GetSeasonAsync("se-harbour-1"));
            // Episodes are listed in their number order within the season.
            Assert.Equal(new[] { "Arrival", "Low Tide", "The Storm" }, season.Episodes.Select(e => e.Title));
        }

        [Fact]
        public void MissingItemIsNotFound()
        {
            var vod = App();

            // Unknown ids of different item kinds all surface as NotFound.
            Assert.Equal(ServiceExceptionKind.NotFound, Fails(() => vod.Videos.GetMovieAsync("m-none")));
            Assert.Equal(ServiceExceptionKind.NotFound, Fails(() => vod.Seasons.GetSeasonAsync("se-none")));
            // A movie of the other tenant
            Assert.Equal(ServiceExceptionKind.NotFound, Fails(() => vod.Videos.GetMovieUriAsync("m-shadows", null)));
        }

        [Fact]
        public void VideoAddressesCarryMarkersInSeconds()
        {
            var vod = App();

            // IsType both checks the result type and returns it typed, so its marker fields can be
            // read.
            var uri = Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetEpisodeUriAsync("e-harbour-1-2", null)));
            // Intro markers arrive as TimeSpans measured from the start of the video.
            Assert.Equal((TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(90)), (uri.IntroStart, uri.IntroEnd));
            // Progress is a fraction of the whole video, not a time.
            Assert.Equal(0.4, uri.PlaybackProgress);
            // The session id is what GetPlaybackTracker is given in the events test.
            Assert.NotNull(uri.VideoSessionId);
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetMovieUriAsync("m-lighthouse", null)));
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetMovieTrailerUriAsync("m-lighthouse", null)));
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetMovieBonusVideoUriAsync("m-lighthouse", "b-lighthouse-making-of", null)));
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Seasons.GetSeasonTrailerUriAsync("se-harbour-1", null)));
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Seasons.GetSeasonBonusVideoUriAsync("se-harbour-1", "b-harbour-cast", null)));
        }

        [Fact]
        public void RatedVideosNeedTheRightPin()
        {
            // Ben's PIN 1234 holds from age 12: The Lighthouse Keeper (12) needs it, Tin Bird (0) does not.
            var vod = App(user: "ben@north.library.example");

            // IsPinRequired is already set on the details, before any address is requested.
            Assert.True(Run(() => vod.Videos.GetMovieAsync("m-lighthouse")).IsPinRequired);
            // A wrong PIN gives a failed result with a reason instead of throwing.
            Assert.Equal(FailedVideoUriResultReason.PinInvalid, Assert.IsType<FailedVideoUriResult>(Run(() => vod.Videos.GetMovieUriAsync("m-lighthouse", "0000"))).Reason);
            // A null PIN counts as invalid for rated content, trailers included.
            Assert.Equal(FailedVideoUriResultReason.PinInvalid, Assert.IsType<FailedVideoUriResult>(Run(() => vod.Seasons.GetSeasonTrailerUriAsync("se-harbour-1", null))).Reason);
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetMovieUriAsync("m-lighthouse", "1234")));
            // An unrated movie needs no PIN, so null is accepted.
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetMovieUriAsync("m-tin-bird", null)));
        }

        [Fact]
        public void PlaybackAsksForReauthenticationUntilTheUserSignsInAgain()
        {
            var vod = App(user: "eva@north.library.example");

            // This user is signed in, yet the playback address is refused until the sign-in is
            // repeated.
            Assert.Equal(FailedVideoUriResultReason.ReauthenticationNeeded, Assert.IsType<FailedVideoUriResult>(Run(() => vod.Videos.GetMovieUriAsync("m-tin-bird", null))).Reason);
            // Signing in again on the same service is enough to make the next address request
            // succeed.
            Assert.Equal(BrowserlessSignInResult.Success, SignIn(vod, "eva@north.library.example", "eva-pass"));
            Assert.IsType<SucceededVideoUriResult>(Run(() => vod.Videos.GetMovieUriAsync("m-tin-bird", null)));
        }

        // Library

        [Fact]
        public void WatchlistIsSortedAndChanged()
        {
            var vod = App();

            // Movies, series and collections share one watchlist and are sorted together by title.
            Assert.Equal(new[] { "Award Winners", "Harbour Lights", "The Lighthouse Keeper" }, LoadAll(Run(() => vod.Watchlist.GetWatchlistAsync(WatchlistSortOrder.Title))).Select(Title));
            // Each Add returns true, one per item kind.
            Assert.True(Run(() => vod.Watchlist.AddMovieToWatchlistAsync("m-tin-bird")));
            Assert.True(Run(() => vod.Watchlist.AddSeriesToWatchlistAsync("s-explorers")));
            Assert.True(Run(() => vod.Watchlist.AddCollectionToWatchlistAsync("c-family")));
            // The collection added last comes first in recently-added order.
            Assert.Equal("Family Evening", Title(Load(Run(() => vod.Watchlist.GetWatchlistAsync(WatchlistSortOrder.RecentlyAdded)))));
            // Each of these removals returns false; the final check against the stored watchlist
            // shows that the items are gone nonetheless.
            Assert.False(Run(() => vod.Watchlist.RemoveMovieFromWatchlistAsync("m-lighthouse")));
            Assert.False(Run(() => vod.Watchlist.RemoveSeriesFromWatchlistAsync("s-harbour")));
            Assert.False(Run(() => vod.Watchlist.RemoveCollectionFromWatchlistAsync("c-award-winners")));
            // The stored watchlist keeps items in the order they were added, so Reverse lists them
            // newest first and shows that only the three added items remain.
            Assert.Equal(new[] { "c-family", "s-explorers", "m-tin-bird" }, this.User(Anna).Watchlist.Select(w => w.Id).Reverse());
        }

        [Fact]
        public void WatchlistCanBePublished()
        {
            var vod = App();

            // Publishing returns the public address, which is built from the user's public
            // watchlist id.
            var publicUri = Run(() => vod.Watchlist.UpdatePublishingStateAsync(true));
            Assert.Equal("https://north.library.example/watchlist/" + this.User(Anna).PublicWatchlistId, publicUri);
            Assert.Equal(publicUri, Run(() => vod.Watchlist.GetPublicUriAsync()));
            // Unpublishing returns null instead of an address.
            Assert.Null(Run(() => vod.Watchlist.UpdatePublishingStateAsync(false)));
        }

        [Fact]
        public void PurchasesAndRentalsAreSorted()
        {
            var vod = App();

            Assert.Equal(new[] { "Arrival", "The Lighthouse Keeper" }, LoadAll(Run(() => vod.VideoPurchases.GetVideoPurchasesAsync(VideoPurchaseSortOrder.PurchaseDate))).Select(Title));
            // The last argument set to true also lists expired rentals; false leaves them out, as
            // the final assertion shows.
            Assert.Equal(new[] { "The Last Night Train", "Paper Kites" }, LoadAll(Run(() => vod.VideoRentals.GetVideoRentalsAsync(VideoRentalSortOrder.RentalDate, true))).Select(Title));
            Assert.Equal(new[] { "Paper Kites", "The Last Night Train" }, LoadAll(Run(() => vod.VideoRentals.GetVideoRentalsAsync(VideoRentalSortOrder.Title, true))).Select(Title));
            // Paper Kites' rental has expired
            Assert.Equal(new[] { "The Last Night Train" }, LoadAll(Run(() => vod.VideoRentals.GetVideoRentalsAsync(VideoRentalSortOrder.Title, false))).Select(Title));
        }

        [Fact]
        public void ContinueWatchingDropsRemovedItems()
        {
            var vod = App();

            // Removal by movie and by series; together they clear every continue-watching flag of
            // the user.
            Run(() => vod.ContinueWatching.RemoveMovieFromContinueWatchingAsync("m-lighthouse"));
            Run(() => vod.ContinueWatching.RemoveSeriesFromContinueWatchingAsync("s-harbour"));
            Assert.All(this.User(Anna).Progress.Values, p => Assert.False(p.InContinueWatching));
            // A second removal of the same movie fails with NotFound, since it is no longer in the
            // list.
            Assert.Equal(ServiceExceptionKind.NotFound, Fails(() => vod.ContinueWatching.RemoveMovieFromContinueWatchingAsync("m-lighthouse")));
        }

        [Fact]
        public void ContinueWatchingReloadsWhenUpdated()
        {
            var vod = App();
            // The continue-watching part appears exactly once on the home page, and Single
            // enforces this.
            var part = LoadAll(Run(() => vod.Pages.GetPageAsync("home")).Parts).OfType<ContinueWatchingPagePart>().Single();
            part.ContentItems.RangeLoaded += (s, e) => { };
            Assert.Contains("The Lighthouse Keeper", LoadAll(part.ContentItems).Select(Title));

            // Removed on another device
            this.backend.Read(_ => this.User(Anna).Progress["m-lighthouse"].InContinueWatching = false);
            // Asks the service to reload continue watching; the part's list changes afterwards,
            // which is why the next line polls.
            vod.ContinueWatching.UpdateContinueWatching();
            // The null-conditional guards against an item slot that is not loaded yet while the
            // list is being refilled.
            Assert.True(SpinWait.SpinUntil(() => part.ContentItems.Count == 1 && part.ContentItems[0]?.ShortTitle == "Low Tide", 10000));
        }

        // Events

        [Fact]
        public void ActivityAndPlaybackAreReported()
        {
            var vod = App();
            var user = this.User(Anna);

            Run(() => vod.Events.SendActivityAsync());
            var uri = (SucceededVideoUriResult)Run(() => vod.Videos.GetMovieUriAsync("m-tin-bird", null));
            // The progress of 0.5 asserted below matches the 360 tracked against the 720 passed
            // here.
            var tracker = vod.Events.GetPlaybackTracker(uri.VideoSessionId, 720);
            // Calls in this order: a start at 0, an update at 360, then finished and external
            // playback.
            tracker.Track(false, 0);
            tracker.Track(true, 360);
            tracker.TrackFinished();
            tracker.TrackExternalPlayback();

            // Events reach the backend asynchronously, so the test polls up to 10 seconds until
            // the playback count, an impression and the movie's progress have all arrived.
            Assert.True(SpinWait.SpinUntil(() => user.EventCounts.GetValueOrDefault("Playback") >= 13 && user.EventCounts.ContainsKey("Impression") && user.Progress.ContainsKey("m-tin-bird"), 10000));
            // SendActivityAsync was called once, so exactly one activity is expected.
            Assert.Equal(1, user.EventCounts["Activity"]);
            Assert.Equal(0.5, user.Progress["m-tin-bird"].Value);
        }

        // Profile

        [Fact]
        public void ProfileIsReadAndUpdated()
        {
            var vod = App();

            var profile = Run(() => vod.Authentication.GetUserProfileAsync());
            // Country and correspondence language are read as objects and compared by their id and
            // ISO code.
            Assert.Equal((Anna, "DE", "en"), (profile.Account.Local.UserName, profile.Country.Id, profile.CorrespondenceLanguage.IsoCode));
            // Replacement values are taken from the profile's Available lists.
            Run(() => vod.Authentication.UpdateUserProfileAsync(new UserProfileUpdate
            {
                Name = "Anna Weber-Lind",
                Country = profile.AvailableCountries.First(c => c.Id == "AT"),
                CorrespondenceLanguage = profile.AvailableCorrespondenceLanguages.First(l => l.IsoCode == "de"),
            }));
            // The backend stores country and language as plain codes.
            Assert.Equal(("Anna Weber-Lind", "AT", "de"), (this.User(Anna).Name, this.User(Anna).Country, this.User(Anna).CorrespondenceLanguage));
        }

        [Fact]
        public void PinUserNameAndPasswordAreChanged()
        {
            var vod = App();

            // The PIN and the age it applies from are updated together.
            Run(() => vod.Authentication.UpdatePinAsync(new PinUpdate { NewPin = "2468", NewPinStartingAge = 16 }));
            Assert.Equal(("2468", 16), (this.User(Anna).Pin, this.User(Anna).PinStartingAge));

            // A user name already taken by another seeded user is refused with a result value, not
            // an exception.
            Assert.Equal(UserNameUpdateResult.UserNameAlreadyInUse, Run(() => vod.Authentication.UpdateUserNameAsync(new UserNameUpdate { NewUserName = "ben@north.library.example" })));
            Assert.Equal(UserNameUpdateResult.Success, Run(() => vod.Authentication.UpdateUserNameAsync(new UserNameUpdate { NewUserName = "anna.weber@north.library.example" })));

            // A wrong old password leaves the password unchanged, so the later change from the
            // original password still succeeds.
            Assert.Equal(PasswordUpdateResult.OldPasswordInvalid, Run(() => vod.Authentication.UpdatePasswordAsync(new PasswordUpdate { OldPassword = "wrong", NewPassword = "new-pass" })));
            Assert.Equal(PasswordUpdateResult.Success, Run(() => vod.Authentication.UpdatePasswordAsync(new PasswordUpdate { OldPassword = "anna-pass", NewPassword = "new-pass" })));
            // Signing in with the new name and new password proves that both changes took effect.
            Assert.Equal(BrowserlessSignInResult.Success, SignIn(vod, "anna.weber@north.library.example", "new-pass"));
        }

        [Fact]
        public void DeviceIsVerifiedByItsUserCode()
        {
            var vod = App();
            using var http = new HttpClient();
            // The device-authorization request is sent straight to the backend as a form post, the
            // way a device without the app's service would, to get a fresh user code.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["client_id"] = "tenant-library-north-app", ["client_secret"] = "secret" });
            // Only the user_code field of the JSON reply is used; GetProperty throws if it is
            // missing.
            var userCode = System.Text.Json.JsonDocument.Parse(Run(async () => await (await http.PostAsync(this.backend.Address + "connect/device-authorization", form)).Content.ReadAsStringAsync())).RootElement.GetProperty("user_code").GetString();

            // An unknown code fails without an exception.
            Assert.Equal(DeviceVerificationResult.Failure, Run(() => vod.Authentication.VerifyDeviceAsync("XXXX-XXXX")));
            Assert.Equal(DeviceVerificationResult.Success, Run(() => vod.Authentication.VerifyDeviceAsync(userCode)));
            // Exactly one device code exists, and it records the signed-in user as its verifier.
            Assert.Equal(Anna, Assert.Single(this.backend.State.DeviceCodes.Values).VerifiedBy.UserName);
        }

        [Fact]
        public void TelevisionSignsInWithTheCodeAPhoneVerifies()
        {
            // A poll interval of 1 second lets the 1100 ms sleeps below wait out the interval
            // between polls.
            this.backend.State.Auth.DeviceCodeInterval = 1;
            var phone = App();
            // A second Host acts as the television, separate from the phone's host.
            var television = new Host();
            television.Start("001");
            var services = ((AndroidApplication)television.Application).Services;
            // The client kind is changed on the options before the VodService is taken from the
            // same container.
            services.Get<VodServiceOptions>().ClientKind = ClientKind.TelevisionApp;
            var tv = services.Get<VodService>();

            var signIn = Run(() => tv.Authentication.GetSignInAsync()).DeviceAuthorization;
            // The first call starts device sign-in and returns the user code without being signed
            // in.
            var code = Run(() => tv.Authentication.SignInAsync(signIn));
            Assert.False(code.Success);
            // Each poll is preceded by a pause longer than the interval set above.
            Thread.Sleep(1100);
            Assert.False(Run(() => tv.Authentication.SignInAsync(signIn)).Success);

            // The phone, already signed in, verifies the TV's code, and the TV's next poll
            // succeeds.
            Assert.Equal(DeviceVerificationResult.Success, Run(() => phone.Authentication.VerifyDeviceAsync(code.UserCode)));
            Thread.Sleep(1100);
            Assert.True(Run(() => tv.Authentication.SignInAsync(signIn)).Success);
            // The TV is now signed in as the phone's user.
            Assert.Equal(Anna, Run(() => tv.Authentication.GetUserProfileAsync()).Account.Local.UserName);

            // Another code that nobody verified stays pending.
            var other = Run(() => tv.Authentication.GetSignInAsync()).DeviceAuthorization;
            var otherCode = Run(() => tv.Authentication.SignInAsync(other));
            Thread.Sleep(1100);
            // Polling an unverified request keeps returning the same user code, without success.
            var poll = Run(() => tv.Authentication.SignInAsync(other));
            Assert.False(poll.Success);
            Assert.Equal(otherCode.UserCode, poll.UserCode);
        }

        // Static pages and forms

        [Fact]
        public void ContactFormReachesTheTenant()
        {
            var vod = App();

            var contact = Run(() => vod.GetContactAsync());
            Assert.Equal((true, "Public Libraries"), (contact.CanSendToTenantGroup, contact.TenantGroupDisplayName));
            // The message is stored with the first tenant, which is the app's own tenant.
            Run(() => vod.SubmitContactFormAsync(new ContactForm { Name = "Anna", EmailAddress = "anna@example.org", Message = "Hello" }));
            Assert.Single(this.backend.State.Seed.Tenants[0].ContactMessages);
            // An invalid email address is rejected as a Validation error rather than being stored.
            Assert.Equal(ServiceExceptionKind.Validation, Fails(() => vod.SubmitContactFormAsync(new ContactForm { Name = "Anna", EmailAddress = "nope", Message = "Hello" })));
        }

        [Fact]
        public void StaticPagesAreRead()
        {
            var vod = App();

            // The questions of at least the first FAQ section are checked for content.
            Assert.NotEmpty(Run(() => vod.GetFrequentlyAskedQuestionsAsync()).First().Questions);
            Assert.NotEmpty(Run(() => vod.GetAboutUsAsync()));
            Assert.NotEmpty(Run(() => vod.GetCooperationsAsync()));
            Assert.NotEmpty(Run(() => vod.GetPrivacyPolicyAsync()));
            Assert.NotEmpty(Run(() => vod.GetTermsOfUseAsync()));
            // The imprint must come with an address.
            Assert.NotNull(Run(() => vod.GetImprintAsync()).Address);
        }

        [Fact]
        public void NewslettersAreSubscribedAndUnsubscribed()
        {
            var vod = App();
            // The same action object is reused for subscribing and unsubscribing.
            var action = new NewsletterAction { EmailAddress = "anna@example.org" };

            Assert.Equal("Weekly picks", Run(() => vod.GetNewslettersAsync()).First().Title);
            Assert.Equal(NewsletterActionResult.Success, Run(() => vod.SubscribeToNewsletterAsync("n-north-weekly", action)));
            // The subscriber list is kept per newsletter id on the tenant.
            Assert.Contains("anna@example.org", this.backend.State.Seed.Tenants[0].NewsletterSubscribers["n-north-weekly"]);
            Assert.Equal(NewsletterActionResult.Success, Run(() => vod.UnsubscribeFromNewsletterAsync("n-north-weekly", action)));
            // A malformed address is refused with a result value rather than an exception.
            Assert.Equal(NewsletterActionResult.EmailAddressNotAccepted, Run(() => vod.SubscribeToNewsletterAsync("n-north-weekly", new NewsletterAction { EmailAddress = "nope" })));
        }
    }
}
