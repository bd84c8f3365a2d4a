/*
 * Drives the app's details screens and playback against a freshly started backend, one test per
 * behaviour. Each test starts the backend, gets a device signed in as a seeded user, opens a
 * screen through a global navigation action with an id argument, and then checks either the text
 * on screen or the backend's recorded state. Each test disposes its backend through `using`, so no
 * test sees another's watchlist or progress changes. The `Text` and `Player` helpers wait before
 * reading, because loading and navigation finish after the tap returns.
 */
using Android.Content;
using Android.Gms.Cast.Framework;
using Android.Widget;
using AndroidHost;
using VodServer;
using Xunit;
using static PrileFen.Tests.Helpers;
using Resource = PrileFen.App.Android.Common.Resource;

namespace PrileFen.Tests
{
    /// <summary>Details screens (movie, series/season/episode, collection, person) and playback, signed in on brand 001.</summary>
    public class DetailsTests
    {
        /// <summary>
        /// Waits for the view to appear, then reads its text. It throws on the cast if that id
        /// belongs to a view that is not a `TextView`.
        /// </summary>
        private static string Text(Host host, string id) => ((TextView)host.WaitForView(id)).Text;

        /// <summary>
        /// Waits until the video player activity is on top, then returns the whole screen dump.
        /// Callers match the stream address and start position against that dump.
        /// </summary>
        private static string Player(Host host)
        {
            host.WaitFor(() => host.Device.TopActivity is PrileFen.App.Android.Common.Application.VideoPlayerActivity);
            return host.Screen();
        }

        [Fact]
        public void MovieDetailsShowHeaderRowsAndShare()
        {
            // Runs before signing in, because signing in goes through the backend's sign-in
            // methods.
            using var backend = Backend.Start();
            var host = SignedIn();
            // The "IdOrUriId" key selects the movie by id, as a tile tap would.
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");

            Assert.Equal("The Lighthouse Keeper", Text(host, "text_view_title"));
            Assert.Equal("FSK 12", Text(host, "text_view_age_rating"));
            var screen = host.Screen();
            foreach (var text in new[] { "Mira Holm", "Best Drama, Coastal Film Festival 2019", "Trailer and bonus videos", "Making of", "You might also like", "Harbour Lights", "Cast and crew", "Director's notes" })
            {
                Assert.Contains(text, screen);
            }

            // Sharing goes out through a chooser. The last sent intent is that chooser, and the
            // real share intent sits in its `EXTRA_INTENT` extra.
            host.Menu("item_share");
            var shared = (Intent)host.Device.SentIntents.Last().Extras.GetParcelable("android.intent.extra.INTENT");
            Assert.Equal("https://north.library.example/movies/the-lighthouse-keeper", shared.GetStringExtra(Intent.ExtraText));
        }

        [Fact]
        public void WatchlistButtonsToggleMovieSeriesAndCollection()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            // This is a live reference to the seed user's list, so each `WaitFor` below sees the
            // backend's changes as they happen.
            var watchlist = backend.User("anna@").Watchlist;

            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");
            host.Tap("button_watchlist");
            // The first tap removes the movie, so the seed starts with it on Anna's watchlist. The
            // second tap adds it back.
            Assert.True(host.WaitFor(() => watchlist.All(e => e.Id != "m-lighthouse")));
            host.Tap("button_watchlist");
            Assert.True(host.WaitFor(() => watchlist.Any(e => e.Id == "m-lighthouse")));

            // An episode's watchlist button works on its series.
            host.Open(Resource.Id.action_any_to_episode, "EpisodeIdOrUriId", "e-harbour-2-1");
            // The assertion is on the series id `s-harbour`, not on the episode id that was
            // opened.
            host.Tap("button_watchlist");
            Assert.True(host.WaitFor(() => watchlist.All(e => e.Id != "s-harbour")));

            host.Open(Resource.Id.action_any_to_collection, "IdOrUriId", "c-award-winners");
            host.Tap("button_watchlist");
            Assert.True(host.WaitFor(() => watchlist.All(e => e.Id != "c-award-winners")));
        }

        [Fact]
        public void UnknownMovieShowsTheServiceUnavailablePanel()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-missing");

            // An id the backend does not know replaces the content with the unavailable panel, and
            // no play button is shown.
            Assert.Equal("Try again", Text(host, "button_service_unavailable"));
            Assert.Null(host.Find("button_play"));
        }

        [Fact]
        public void SeriesShowsItsCurrentEpisodeAndSeasonPicker()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            // The episode destination also takes a series: the bundle key (`SeriesIdOrUriId`,
            // `SeasonIdOrUriId` or `EpisodeIdOrUriId`) says which kind of id is passed.
            host.Open(Resource.Id.action_any_to_episode, "SeriesIdOrUriId", "s-harbour");

            // Anna stopped in episode 2 of season 1.
            Assert.Equal("Season 1 · Episode 2 · Low Tide", Text(host, "text_view_subtitle"));
            // Each time the picker is opened it is a new list, so it is awaited again before an
            // item is chosen.
            host.Tap("linear_layout_selection");
            host.WaitForView("list");
            host.Item("list", 0);
            Assert.Equal("Season 1", Text(host, "text_view_title#2"));
            Assert.Contains("The Storm", host.Screen());

            host.Tap("linear_layout_selection");
            host.WaitForView("list");
            host.Item("list", 1);
            host.WaitForText("Fog");
            Assert.Equal("Season 2", Text(host, "text_view_title#2"));
            // Choosing season 2 replaces the episode row, so the season 1 title is gone.
            Assert.DoesNotContain("The Storm", host.Screen());

            // Tapping an episode shows it in place.
            host.Item("recycler_view#2", 1);
            host.WaitForText("Season 2 · Episode 2 · Fog");
        }

        [Fact]
        public void SeasonPickerNeedsTwoSeasons()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            // This season's series has one season only, so the picker should not open.
            host.Open(Resource.Id.action_any_to_episode, "SeasonIdOrUriId", "se-explorers-1");

            Assert.Equal("Season 1 · Episode 1 · The Big Tree", Text(host, "text_view_subtitle"));
            host.Tap("linear_layout_selection");
            // `Settle` is used instead of a wait, because the check is that the list never
            // appears.
            host.Settle();
            Assert.Null(host.Find("list"));
        }

        [Fact]
        public void PlayingAMovieResumesAndReportsProgress()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");

            host.Tap("button_play");
            // Playing a movie that has saved progress first offers where to start. Item 0 resumes.
            host.WaitForText("Continue where you left off");
            host.Item("list", 0);

            // 35 % of 92 minutes: the player gets the address the backend gave, at the saved position.
            Assert.Matches("/streams/m-lighthouse/manifest.mpd\\?duration=5520 at 193[123]s", Player(host));
            // The condition never holds, so this simply lets playback run for the whole 2500
            // before going back.
            host.WaitFor(() => false, 2500);
            host.Back();

            var anna = backend.User("anna@");
            // Progress has to rise above the saved 0.35, and a "Playback" event has to be counted,
            // before the test passes.
            Assert.True(host.WaitFor(() => anna.EventCounts.GetValueOrDefault("Playback") > 0 && anna.Progress["m-lighthouse"].Value > 0.35));
            Assert.NotNull(host.WaitForView("button_play"));
        }

        [Fact]
        public void PinIsAskedAndAWrongPinIsRefused()
        {
            using var backend = Backend.Start();
            // Ben's playback asks for a PIN; 1234 is the one the backend accepts further down.
            var host = SignedIn("ben");
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");

            host.Tap("button_play");
            host.WaitForView("text_input_edit_text_pin");
            host.Type("text_input_edit_text_pin", "9999");
            // `button1` is the dialog's positive button.
            host.Tap("button1");
            Assert.Equal("Wrong PIN", Text(host, "title"));
            // Closes the "Wrong PIN" dialog so that Play can be tapped again.
            host.Tap("button1");

            host.Tap("button_play");
            host.WaitForView("text_input_edit_text_pin");
            host.Type("text_input_edit_text_pin", "1234");
            host.Tap("button1");
            Assert.Contains("/streams/m-lighthouse/manifest.mpd", Player(host));
            host.Back();

            // Episodes take a PIN of four characters.
            host.Open(Resource.Id.action_any_to_episode, "EpisodeIdOrUriId", "e-harbour-1-1");
            host.Tap("button_play");
            host.WaitForView("text_input_edit_text_pin");
            host.Type("text_input_edit_text_pin", "999");
            // With three characters the confirm button stays disabled, so a four-character PIN is
            // needed before it can be submitted.
            Assert.False(host.Find("button1").Enabled);
            host.Type("text_input_edit_text_pin", "9999");
            host.Tap("button1");
            Assert.Equal("Wrong PIN", Text(host, "title"));
        }

        [Fact]
        public void PlaybackAsksToSignInAgainWhenTheBackendRequiresIt()
        {
            using var backend = Backend.Start();
            // Eva's account is flagged to need re-authentication, so playback is refused until she
            // signs in again.
            var host = SignedIn("eva");
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");

            host.Tap("button_play");
            Assert.Equal("Sign in again", Text(host, "title"));
            Assert.Equal("Sign in", Text(host, "button1"));
            host.Tap("button1");

            // The re-authenticate dialog signs in again (with the library account), and the movie then plays
            host.WaitForText("Library account");
            // Item 0 of the method list is the library account, the same one the helpers sign in
            // with.
            host.Item("recycler_view", 0);
            host.WaitForView("text_input_edit_text_user_name");
            host.Type("text_input_edit_text_user_name", "eva@north.library.example");
            host.Type("text_input_edit_text_password", "eva-pass");
            host.Tap("button_sign_in");
            Assert.Contains("/streams/m-lighthouse/", Player(host));
        }

        [Fact]
        public void ASeasonTrailerRefusedUntilSigningInAgainCanBeTappedAgain()
        {
            using var backend = Backend.Start();
            var host = SignedIn("eva");
            host.Open(Resource.Id.action_any_to_episode, "EpisodeIdOrUriId", "e-harbour-1-1");
            host.WaitForText("Meet the cast");

            // "3/0" is row 3, item 0 of the nested list, here the season trailer.
            host.Item("recycler_view", "3/0");
            host.Settle();
            // After the refusal, no tile may remain in its loading state.
            Assert.DoesNotContain("(loading)", host.Screen());
            host.Item("recycler_view", "3/0");
            host.Settle();
            // Two requests show that the second tap reached the backend again instead of being
            // swallowed after the first refusal.
            Assert.Equal(2, backend.Requested.Count(p => p.EndsWith("/seasons/se-harbour-1/trailer-uri", StringComparison.Ordinal)));
        }

        [Fact]
        public void TrailerAndBonusVideoPlay()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");

            // The movie's third list holds the trailer (item 0) and the bonus video (item 1).
            host.Item("recycler_view#3", 0);
            Assert.Contains("/streams/m-lighthouse-trailer/", Player(host));
            host.Back();

            host.Item("recycler_view#3", 1);
            Assert.Contains("/streams/b-lighthouse-making-of/", Player(host));
        }

        [Fact]
        public void NextEpisodeIsOfferedAtTheCredits()
        {
            using var backend = Backend.Start();
            // Set before signing in, so the app loads progress already at 0.97. That is near the
            // credits, where the player offers the next episode.
            backend.User("anna@").Progress["e-explorers-1-1"] = new Progress { Value = 0.97, Updated = DateTime.UtcNow };
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_episode, "EpisodeIdOrUriId", "e-explorers-1-1");

            host.Tap("button_play");
            host.WaitForView("list");
            // Item 0 resumes at 0.97, so the player opens close to the end.
            host.Item("list", 0);
            Player(host);
            Assert.Equal("Next episode", Text(host, "button_next_item"));

            // The next episode's season arrives while its player is on top.
            backend.Slow("/seasons/");
            host.Tap("button_next_item");
            host.WaitForText("/streams/e-explorers-1-2/manifest.mpd");
            // The condition never holds; this waits the full 3000 so the delayed season can arrive
            // before going back.
            host.WaitFor(() => false, 3000);
            host.Back();
            host.WaitForText("Season 1 · Episode 2 · Down the River");
            // The season's row lists its episodes again.
            host.Settle();
            // The details screen must show episode 2 and also fill its season row again once the
            // late season has arrived.
            Assert.Contains("\"Night Sky\"", host.Screen());
        }

        [Fact]
        public void WithACastSessionTheReceiverGetsTheStream()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-lighthouse");
            // Starting a cast session before Play makes playback go to the receiver instead of the
            // local player.
            var sessionManager = CastContext.GetSharedInstance(host.Device.TopActivity).SessionManager;
            sessionManager.StartSession(new Intent());

            host.Tap("button_play");
            host.WaitForView("list");
            host.Item("list", 1);

            // With a session running, the expanded cast controller opens in place of the video
            // player.
            Assert.True(host.WaitFor(() => host.Device.TopActivity is PrileFen.App.Android.Common.Application.CastExpandedControllerActivity));
            var media = sessionManager.CurrentCastSession.RemoteMediaClient.MediaInfo;
            // The receiver gets the same manifest address and duration that the local player is
            // given.
            Assert.EndsWith("/streams/m-lighthouse/manifest.mpd?duration=5520", media.ContentId);
            Assert.Equal("The Lighthouse Keeper", media.Metadata.Values[Android.Gms.Cast.MediaMetadata.KeyTitle]);
        }

        [Fact]
        public void CollectionShowsItsItemsAndSuggestions()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_collection, "IdOrUriId", "c-award-winners");

            host.WaitForText("Films and series that won prizes.");
            var screen = host.Screen();
            Assert.Contains("The Last Night Train", screen);
            Assert.Contains("You might also like", screen);
            Assert.Contains("Family Evening", screen);

            // Item 2 of the collection's list is the train movie, and tapping it opens the movie
            // details.
            host.Item("recycler_view", 2);
            Assert.Equal("The Last Night Train", Text(host, "text_view_title"));
        }

        [Fact]
        public void PersonShowsBiographyAndParticipations()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_person, "IdOrUriId", "p-mira-holm");

            host.WaitForText("Mira Holm directs quiet dramas set on the coast.");
            host.WaitForText("Director");
            // Item 1 of the participations opens the series, which shows Anna's current episode,
            // as it does in SeriesShowsItsCurrentEpisodeAndSeasonPicker.
            host.Item("recycler_view#2", 1);
            host.WaitForText("Season 1 · Episode 2 · Low Tide");
        }
    }
}
