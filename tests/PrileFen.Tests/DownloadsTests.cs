/*
 * Drives the signed-in app's downloads feature end to end against a started backend. Each test
 * starts a download from a movie or episode details screen and checks three things: the download
 * button's text, the rows of the downloads tab, and the state the DownloadsService holds. The
 * private helpers reach that service through the application's service container and read its
 * Downloads list and its internal download manager. They poll with Host.WaitFor, so assertions
 * wait for download progress made off the test's thread. Steps come in a fixed order, for example
 * waiting for "Downloaded" before backing out to the downloads tab.
 */
using Android.Widget;
using AndroidHost;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services.Downloads;
using VodServer;
using Xunit;
using static PrileFen.Tests.Helpers;
using Resource = PrileFen.App.Android.Common.Resource;

namespace PrileFen.Tests
{
    /// <summary>Downloads on brand 001: started from the details screens, managed and played in the downloads tab, kept across restarts.</summary>
    public class DownloadsTests
    {
        /// <summary>
        /// Resolved from host.Application on every call, not cached, so each read goes through the
        /// application the host holds at that moment.
        /// </summary>
        private static DownloadsService Downloads(Host host) => ((AndroidApplication)host.Application).Services.Get<DownloadsService>();

        /// <summary>The first entry of the app's downloads (read by index: the service edits the list on its own thread).</summary>
        private static Download FirstDownload(Host host)
        {
            var downloads = Downloads(host).Downloads;
            // Returns null on an empty list, so polls like FirstDownload(host)?.State can run
            // before any download exists.
            return downloads.Count > 0 ? downloads[0] : null;
        }

        /// <summary>Waits until the download manager has stopped the download for the pause asked for, and the screen shows it.</summary>
        private static void WaitUntilPaused(Host host, string id)
        {
            // First stage: Single() requires exactly one current download in the manager, and that
            // download's stop reason must be nonzero.
            Assert.True(host.WaitFor(() => Downloads(host).InternalDownloadManager.CurrentDownloads.Single().StopReason != 0));
            // Second stage: the app's own entry must read Paused, and the text at id must still
            // end in a percentage sign. A finished download fails this, since it shows Downloaded.
            // The screen dump is the failure message.
            Assert.True(host.WaitFor(() => FirstDownload(host)?.State == DownloadState.Paused && Text(host, id)?.EndsWith('%') == true), host.Screen());
        }

        /// <summary>
        /// Null when no view has that id, so callers can chain ?. checks without a separate
        /// existence test.
        /// </summary>
        private static string Text(Host host, string id) => ((TextView)host.Find(id))?.Text;

        /// <summary>Opens the movie and starts its download (no rental to start, no PIN).</summary>
        private static void StartDownload(Host host, string movieId)
        {
            // The movie id travels in the IdOrUriId argument of the global action. Waiting for the
            // button makes sure the tap lands on the new details screen.
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", movieId);
            host.WaitForView("button_download");
            host.Tap("button_download");
        }

        /// <summary>Taps the row of the list on screen that shows the text.</summary>
        private static void OpenRow(Host host, string text)
        {
            // Waiting for the text first makes sure the list has laid out rows before adapter
            // positions are scanned.
            host.WaitForText(text);
            var list = (RecyclerView)host.Find("recycler_view");
            // Scans positions from 0 and taps the first row whose visible text views include one
            // with exactly this text.
            host.Item("recycler_view", Enumerable.Range(0, list.GetAdapter().ItemCount)
                .First(i => ScreenPrinter.VisibleViews(list.FindViewHolderForAdapterPosition(i).ItemView).OfType<TextView>().Any(v => v.Text == text)));
        }

        /// <summary>
        /// The 20000 timeout has to cover the whole download, from the tap to the button reading
        /// Downloaded.
        /// </summary>
        private static void WaitUntilDownloaded(Host host) =>
            Assert.True(host.WaitFor(() => Text(host, "button_download") == "Downloaded", 20000), host.Screen());

        /// <summary>Back from the details screen to the main screen, then its downloads tab, until its first row shows the title.</summary>
        private static void ShowDownloads(Host host, string title)
        {
            host.Back();
            // The bottom navigation must exist before its downloads item can be chosen.
            host.WaitForView("bottom_navigation_view");
            host.Menu("item_downloads");
            // The asterisk marks the selected menu item in the screen dump.
            host.WaitForText("*item_downloads");
            // Without a suffix the id reads the first row; a #2 suffix, used further down, reads
            // the second.
            Assert.True(host.WaitFor(() => Text(host, "text_view_title") == title), host.Screen());
        }

        [Fact]
        public void MovieDownloadShowsItsProgressThenOpensTheDownloadsTab()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            // Anna's rental of the night train has started: it downloads at once and expires with the rental.
            StartDownload(host, "m-night-train");

            // Any of the four intermediate percentages counts, since the poll can catch the
            // download at any step. 0% and 100% do not count as progress here.
            Assert.True(host.WaitFor(() => Text(host, "button_download") is "20%" or "40%" or "60%" or "80%"), host.Screen());
            WaitUntilDownloaded(host);
            // Once downloaded, the same button leads to the downloads tab instead of downloading
            // again.
            host.Tap("button_download");

            host.WaitForText("*item_downloads");
            Assert.True(host.WaitFor(() => Text(host, "text_view_title") == "The Last Night Train"), host.Screen());
            // The subtitle joins the state with the rental's remaining time. A rental started 5
            // hours ago for 48 hours leaves 43.
            Assert.Equal("Downloaded, expires in 43 hours", Text(host, "text_view_subtitle"));
        }

        [Fact]
        public void RentalDownloadAsksToStartTheRentalAndForThePin()
        {
            using var backend = Backend.Start();
            var host = SignedIn("ben");
            // Single() also fails the test if this user has more than one rental in the seed.
            var rental = backend.User("ben@").Rentals.Single();
            host.Open(Resource.Id.action_any_to_movie, "IdOrUriId", "m-night-train");
            host.WaitForView("button_download");

            host.Tap("button_download");
            host.WaitForText("Downloading starts your rental period.");
            // button2 is the dialog's negative button. Declining must stop there, with no PIN
            // prompt.
            host.Tap("button2");
            Assert.Null(host.Find("text_input_edit_text_pin"));

            host.Tap("button_download");
            host.WaitForText("Downloading starts your rental period.");
            host.Tap("button1");
            host.WaitForView("text_input_edit_text_pin");
            host.Type("text_input_edit_text_pin", "9999");
            // 9999 is rejected: an error dialog follows, and dismissing it must leave the rental
            // unstarted and no download entry in the service.
            host.Tap("button1");
            host.WaitForText("Wrong PIN");
            host.Tap("button1");
            Assert.Null(backend.Read(_ => rental.Started));
            Assert.Null(FirstDownload(host));

            host.Tap("button_download");
            host.WaitForText("Downloading starts your rental period.");
            host.Tap("button1");
            host.WaitForView("text_input_edit_text_pin");
            // With the PIN the backend accepts, the rental starts and the download runs to the
            // end.
            host.Type("text_input_edit_text_pin", "1234");
            host.Tap("button1");
            WaitUntilDownloaded(host);
            Assert.NotNull(backend.Read(_ => rental.Started));
        }

        [Fact]
        public void EpisodeDownloadAsksToSignInAgainWhenTheBackendRequiresIt()
        {
            using var backend = Backend.Start();
            var host = SignedIn("eva");
            host.Open(Resource.Id.action_any_to_episode, "EpisodeIdOrUriId", "e-harbour-1-1");
            host.WaitForView("button_download");

            host.Tap("button_download");
            // The backend refuses this user's download until they sign in again. Confirming opens
            // the sign-in methods, whose first row is the library account form.
            host.WaitForText("Sign in again");
            host.Tap("button1");
            host.WaitForText("Library account");
            host.Item("recycler_view", 0);
            host.WaitForView("text_input_edit_text_user_name");
            host.Type("text_input_edit_text_user_name", "eva@north.library.example");
            host.Type("text_input_edit_text_password", "eva-pass");
            host.Tap("button_sign_in");

            // After signing in, the download goes on without another tap on the download button.
            WaitUntilDownloaded(host);
        }

        [Fact]
        public void EpisodeDownloadPausesAndResumesFromItsScreen()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            host.Open(Resource.Id.action_any_to_episode, "EpisodeIdOrUriId", "e-harbour-1-1");
            host.WaitForView("button_download");
            host.Tap("button_download");
            // A percentage shows the download is running before the sheet is opened.
            Assert.True(host.WaitFor(() => Text(host, "button_download")?.EndsWith('%') == true), host.Screen());

            // While it runs, the sheet offers to pause or cancel it.
            host.Tap("button_download");
            host.WaitForView("linear_layout_pause_download");
            // While running, the sheet offers pause and cancel but no resume.
            Assert.Null(host.Find("linear_layout_resume_download"));
            Assert.Equal("Cancel download", Text(host, "text_view_cancel_download"));
            host.Tap("linear_layout_pause_download");
            WaitUntilPaused(host, "button_download");
            var paused = Text(host, "button_download");
            // A condition that is never true turns WaitFor into a 2000 wait. The unchanged text
            // afterwards shows that no progress is made while paused.
            host.WaitFor(() => false, 2000);
            Assert.Equal(paused, Text(host, "button_download"));

            host.Tap("button_download");
            host.WaitForView("linear_layout_resume_download");
            // Once paused, the sheet swaps pause for resume.
            Assert.Null(host.Find("linear_layout_pause_download"));
            host.Tap("linear_layout_resume_download");
            WaitUntilDownloaded(host);
        }

        [Fact]
        public void DownloadsTabPausesResumesAndCancelsADownload()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            // The empty message is checked before any download exists. Going home then leaves a
            // screen from which StartDownload can navigate.
            host.Menu("item_downloads");
            host.WaitForText("Videos you download appear here.");
            host.Menu("item_home");
            StartDownload(host, "m-lighthouse");
            Assert.True(host.WaitFor(() => Text(host, "button_download")?.EndsWith('%') == true), host.Screen());
            ShowDownloads(host, "The Lighthouse Keeper");
            // The tab's row shows the running percentage in its subtitle, as the details button
            // does.
            Assert.EndsWith("%", Text(host, "text_view_subtitle"));

            // A tap on the row offers to pause it; paused, it keeps its percentage.
            host.Item("recycler_view", 0);
            host.WaitForView("linear_layout_pause_download");
            host.Tap("linear_layout_pause_download");
            // Here the percentage is read from the row's subtitle, not from the details button.
            WaitUntilPaused(host, "text_view_subtitle");
            var paused = Text(host, "text_view_subtitle");
            host.WaitFor(() => false, 2000);
            Assert.Equal(paused, Text(host, "text_view_subtitle"));

            // Its action button offers to resume or cancel it.
            host.Tap("button_action");
            host.WaitForView("linear_layout_resume_download");
            host.Tap("linear_layout_resume_download");
            // Resuming is checked on the service's state, since the row's text may not change at
            // once.
            Assert.True(host.WaitFor(() => FirstDownload(host)?.State == DownloadState.Downloading));
            host.Tap("button_action");
            host.WaitForView("linear_layout_cancel_download");
            host.Tap("linear_layout_cancel_download");

            host.WaitForText("Videos you download appear here.");
            // Cancelling removes the download from the manager itself, not only the row from the
            // list.
            Assert.Empty(Downloads(host).InternalDownloadManager.CurrentDownloads);
        }

        [Fact]
        public void FinishedDownloadIsRemovedAfterConfirmationAndAnExpiredOneAtOnce()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            StartDownload(host, "m-lighthouse");
            WaitUntilDownloaded(host);
            // The night train's rental ends in a few seconds, so its download expires soon after it finishes.
            var rental = backend.User("anna@").Rentals.First(r => r.Video == "m-night-train");
            // Nine seconds ahead. The later wait of up to 10000 lets this moment pass after the
            // download has finished.
            var expiry = DateTime.UtcNow.AddSeconds(9);
            // Starting the rental PeriodHours before expiry makes it end exactly at expiry. For a
            // 48 hour period, Started becomes expiry minus 48 hours.
            backend.Read(_ => rental.Started = expiry.AddHours(-rental.PeriodHours));
            // Back to the previous screen before opening the second movie.
            host.Back();
            StartDownload(host, "m-night-train");
            WaitUntilDownloaded(host);
            // The result is not asserted; the call only holds the test until expiry has passed.
            host.WaitFor(() => DateTime.UtcNow > expiry, 10000);
            ShowDownloads(host, "The Last Night Train");

            var list = (RecyclerView)host.WaitForView("recycler_view");
            // Two rows: the expired one first, then the finished one, which is read through the #2
            // suffix.
            Assert.Equal(2, list.GetAdapter().ItemCount);
            Assert.Equal("Expired", Text(host, "text_view_subtitle"));
            Assert.Equal("Downloaded", Text(host, "text_view_subtitle#2"));

            // The expired one neither plays nor asks before it goes.
            host.Item("recycler_view", 0);
            // Settle lets any navigation from the tap happen before checking that the player did
            // not open.
            host.Settle();
            Assert.IsNotType<VideoPlayerActivity>(host.Device.TopActivity);
            host.Tap("button_action");
            // An expired row is removed at once. No confirmation button appears, and the remaining
            // row moves to the top.
            host.WaitFor(() => list.GetAdapter().ItemCount == 1);
            Assert.Null(host.Find("button1"));
            Assert.Equal("The Lighthouse Keeper", Text(host, "text_view_title"));

            host.Tap("button_action");
            host.WaitForText("Remove the download?");
            // Declining the confirmation keeps the row, which Settle lets the list show before the
            // count is checked.
            host.Tap("button2");
            host.Settle();
            Assert.Equal(1, list.GetAdapter().ItemCount);
            host.Tap("button_action");
            host.WaitForText("Remove the download?");
            host.Tap("button1");
            host.WaitForText("Videos you download appear here.");
            // Confirming empties both the tab and the download manager.
            Assert.Empty(Downloads(host).InternalDownloadManager.CurrentDownloads);
        }

        [Fact]
        public void FinishedDownloadPlaysOfflineAndOffersItsPositionAfterARestart()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            StartDownload(host, "m-lighthouse");
            WaitUntilDownloaded(host);
            ShowDownloads(host, "The Lighthouse Keeper");

            host.Item("recycler_view", 0);
            Assert.True(host.WaitFor(() => host.Device.TopActivity is VideoPlayerActivity));
            var download = FirstDownload(host);
            // The player activity receives the download's id in its Arguments bundle, tying
            // playback to this entry.
            Assert.Equal(download.Id, host.Device.TopActivity.Intent.GetBundleExtra("Arguments").GetString("DownloadId"));
            // About 2500 of playback, so leaving the player stores a position of at least 1000 on
            // the download.
            host.WaitFor(() => false, 2500);
            host.Back();
            Assert.True(host.WaitFor(() => download.StartPlaybackPosition >= 1000));
            // Kept to compare with the player's position after the restart.
            var position = download.StartPlaybackPosition.Value;

            // The download and its position come back when the app starts again; a series opens beside it.
            host.Restart();
            host.WaitForView("tab_layout_home");
            host.Settle();
            // Opening a series screen after the restart, before the downloads tab, checks that
            // other details still load with a stored download present.
            host.Open(Resource.Id.action_any_to_episode, "SeriesIdOrUriId", "s-harbour");
            host.WaitForText("Season 1 · Episode 2 · Low Tide");
            host.Back();
            host.WaitForView("bottom_navigation_view");
            host.Menu("item_downloads");
            host.WaitForText("*item_downloads");
            Assert.True(host.WaitFor(() => Text(host, "text_view_title") == "The Lighthouse Keeper"), host.Screen());
            Assert.Equal("Downloaded", Text(host, "text_view_subtitle"));
            // The stored position has to come back with the restarted service before the row can
            // offer it.
            Assert.True(host.WaitFor(() => FirstDownload(host)?.StartPlaybackPosition != null));

            // Without the backend it plays its tracks from the downloads cache, with its licence.
            Backend.Down();
            host.Item("recycler_view", 0);
            host.WaitForText("Continue watching?");
            // The first option of the prompt resumes playback, which the CurrentPosition check
            // confirms against the stored position.
            host.Item("list", 0);

            Assert.True(host.WaitFor(() => host.Device.TopActivity is VideoPlayerActivity));
            var player = ((Com.Google.Android.Exoplayer2.UI.PlayerView)host.WaitForView("player_view")).Player;
            Assert.True(player.CurrentPosition >= position);
            var source = (Com.Google.Android.Exoplayer2.Source.DefaultMediaSourceFactory.Source)player.MediaSource;
            var cache = (Com.Google.Android.Exoplayer2.Upstream.Cache.CacheDataSource.Factory)source.DataSourceFactory;
            // The media source has to read through a read-only cache factory over the service's
            // internal download cache.
            Assert.Same(Downloads(host).InternalDownloadCache, cache.Cache);
            Assert.True(cache.IsReadOnly);
            // Fetched again after the restart instead of reusing the entry read before it.
            download = FirstDownload(host);
            Assert.Equal(download.DownloadRequest.StreamKeys, source.MediaItem.StreamKeys);
            Assert.NotNull(download.License);
            // The media item carries the download's stream keys and its stored licence as the DRM
            // key set id.
            Assert.Equal(download.License, source.MediaItem.DrmKeySetId);
        }

        [Fact]
        public void DownloadRequestFollowsTheQualitySetting()
        {
            using var backend = Backend.Start();
            var host = SignedIn();
            // Taken once. The same service is read after the settings change, since there is no
            // restart in between.
            var downloads = Downloads(host);
            host.Menu("item_profile");
            OpenRow(host, "App settings");
            OpenRow(host, "Download quality");
            host.WaitForView("list");
            // Option 2 of the quality list. The settings row then shows "Low" as the chosen value.
            host.Item("list", 2);
            host.WaitForText("\"Low\"");
            // No mobile network and no SD card: their settings are not offered.
            Assert.DoesNotContain("Downloads over mobile data", host.Screen());
            Assert.DoesNotContain("Download storage", host.Screen());
            host.Back();
            host.WaitForText("Sign out");
            host.Back();
            // Two backs leave the settings and profile screens for the main screen.
            host.WaitForView("bottom_navigation_view");

            StartDownload(host, "m-lighthouse");
            // Waits for the request to reach the manager before its stream keys are read.
            Assert.True(host.WaitFor(() => downloads.InternalDownloadManager.CurrentDownloads.Count == 1));

            // Only the video track within the low bitrate; no SD card, so the internal storage takes it
            // although external storage is asked for, and without a mobile network it waits for an unmetered one.
            var keys = downloads.InternalDownloadManager.CurrentDownloads.Single().Request.StreamKeys;
            // Only group 0 is checked: it must contain stream index 0 and nothing else.
            Assert.Equal(new[] { 0 }, keys.Where(k => k.GroupIndex == 0).Select(k => k.StreamIndex));
            Assert.Null(downloads.ExternalDownloadManager);
            Assert.True(downloads.InternalDownloadManager.Requirements.IsUnmeteredNetworkRequired);
        }
    }
}
