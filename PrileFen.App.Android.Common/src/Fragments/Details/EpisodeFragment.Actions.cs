/*
 * Runs the four asynchronous actions of the episode details screen: downloading the episode,
 * playing it, playing its season trailer and toggling the series on the watchlist. Each action
 * asks the video service for a result, clears its own in-progress flag, and then posts the UI work
 * to the fragment's view. That posted work does nothing unless the fragment is resumed. When it
 * runs, it redraws the header row, or the bonus-video row for the trailer, and then shows a
 * dialog, an alert or the player. Failures are split into an invalid PIN, a needed re-login, an
 * unavailable service and any other service error. Playback records in the view model whether the
 * episode, the trailer or neither is the active playback.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using PrileFen.App.Android.Common;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Dialog;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using static AndroidX.AppCompat.App.AlertDialog;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using static Google.Android.Material.Button.MaterialButton;
using static Google.Android.Material.Dialog.MaterialAlertDialogBuilder;
using AndroidResource = Android.Resource;
using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
using Object = Java.Lang.Object;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener
    {
        #region Private methods

        /// <summary>
        /// Gets a playable URI for the episode with the entered PIN and, on success, hands it to
        /// the downloads service. Each branch that finishes the attempt clears isStartingDownload
        /// before it posts UI work. The flag is therefore reset even when the view is gone or the
        /// fragment is paused and the posted work is skipped.
        /// </summary>
        private async Task StartDownloadAsync()
        {
            // Only ServiceException is caught here, in two clauses. Any other exception, including
            // one from the downloads service, leaves this method with the flag still set.
            try
            {
                // The PIN is sent with the episode id, so a wrong PIN comes back as a failed
                // result with a reason rather than as an exception.
                var result = await vodService.Videos.GetEpisodeUriAsync(viewModel.Episode.Id, viewModel.Pin);

                switch (result)
                {
                    case FailedVideoUriResult failedVideoUriResult:
                        // Only the PinInvalid and ReauthenticationNeeded reasons are handled; a
                        // failed result with any other reason reaches the break without further
                        // work.
                        if (failedVideoUriResult.Reason == FailedVideoUriResultReason.PinInvalid)
                        {
                            isStartingDownload = false;

                            // View is null once the fragment's view has been destroyed, and the
                            // null-conditional then drops the whole UI update.
                            View?.Post(() =>
                            {
                                // Posted work runs later on the UI thread, so the fragment may
                                // have been paused or stopped by then. The dialog and redraw are
                                // skipped in that case.
                                if (!IsResumed)
                                    return;

                                // The range starts and ends at the header's position in items, so
                                // only that row is refreshed. For example, with Header first in
                                // items the range is (0, 0), and the item count is passed
                                // alongside it.
                                adapter.NotifyChanged(
                                    items.Count(),
                                    new Range(items.ToList().IndexOf(Item.Header),
                                        items.ToList().IndexOf(Item.Header)));

                                // The positive button exists only once the dialog is shown, which
                                // is why it is fetched and tinted with the tenant's highlight
                                // colour after Show().
                                new MaterialAlertDialogBuilder(Activity)
                                    .SetTitle(localizationService.Get("Views:Dialog:PinInvalid:Title"))
                                    .SetMessage(localizationService.Get("Views:Dialog:PinInvalid:Message"))
                                    .SetPositiveButton(localizationService.Get("Views:Dialog:PinInvalid:OkButton"),
                                        (s, e) => { })
                                    .Show()
                                    .GetButton((int)DialogButtonType.Positive)
                                    .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                            });
                        }
                        else if (failedVideoUriResult.Reason == FailedVideoUriResultReason.ReauthenticationNeeded)
                        {
                            isStartingDownload = false;

                            View?.Post(() =>
                            {
                                if (!IsResumed)
                                    return;

                                adapter.NotifyChanged(
                                    items.Count(),
                                    new Range(items.ToList().IndexOf(Item.Header),
                                        items.ToList().IndexOf(Item.Header)));

                                new MaterialAlertDialogBuilder(Activity)
                                    .SetTitle(localizationService.Get("Views:Reauthenticate:Title"))
                                    .SetMessage(localizationService.Get("Views:Reauthenticate:ShortContent"))
                                    .SetPositiveButton(localizationService.Get("Views:Reauthenticate:OkButton"),
                                        (s, e) =>
                                        {
                                            // This is set only when the viewer taps OK, which
                                            // marks the sign-in as started for a download.
                                            // Cancelling the dialog leaves the flag untouched and
                                            // does not navigate.
                                            viewModel.IsReauthenticatingForDownload = true;

                                            var arguments = new Bundle();
                                            // Passes this view model's InstanceId to the
                                            // reauthentication destination under the
                                            // ListenerInstanceId key.
                                            arguments.SetValue("ListenerInstanceId", viewModel.InstanceId);

                                            // Navigation goes through the root navigation host of
                                            // the activity, not through this fragment's own
                                            // controller.
                                            AndroidX.Navigation.Navigation
                                                .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                                                .TryNavigate(
                                                    Resource.Id.action_episode_to_reauthenticate_root,
                                                    arguments);
                                        })
                                    .Show()
                                    .GetButton((int)DialogButtonType.Positive)
                                    .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                            });
                        }

                        break;
                    case SucceededVideoUriResult succeededVideoUriResult:
                        // Any successful URI fetch marks the rental as started. An existing true
                        // value is left alone.
                        if (viewModel.HasRentalStarted == false)
                            viewModel.HasRentalStarted = true;

                        // This is awaited before the flag is cleared, so the header redraw below
                        // already sees the new Download value. A ServiceException thrown here is
                        // handled by the catch clauses below.
                        viewModel.Download = await downloadsService.StartDownloadAsync(this, viewModel.Episode,
                            succeededVideoUriResult);
                        isStartingDownload = false;

                        View?.Post(() =>
                        {
                            if (!IsResumed)
                                return;

                            adapter.NotifyChanged(
                                items.Count(),
                                new Range(items.ToList().IndexOf(Item.Header),
                                    items.ToList().IndexOf(Item.Header)));
                        });

                        break;
                }
            }
            catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.ServiceUnavailable)
            {
                // This filtered clause must precede the general ServiceException clause. An
                // unavailable service gets the download-failed dialog, and every other
                // ServiceException falls through to the generic alert.
                isStartingDownload = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(
                        items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header),
                            items.ToList().IndexOf(Item.Header)));

                    new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(localizationService.Get("Views:Dialog:DownloadFailed:Title"))
                        .SetMessage(localizationService.Get("Views:Dialog:DownloadFailed:Message"))
                        .SetPositiveButton(localizationService.Get("Views:Dialog:DownloadFailed:OkButton"),
                            (s, e) => { })
                        .Show()
                        .GetButton((int)DialogButtonType.Positive)
                        .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                });
            }
            catch (ServiceException exception)
            {
                isStartingDownload = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(
                        items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header),
                            items.ToList().IndexOf(Item.Header)));
                    // The generic alert receives the exception itself and the tenant colour, so
                    // the message is chosen from the exception and not from a fixed text.
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, exception);
                });
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// This works like the download path, but a success opens the player, passing the start
        /// position and whether to resume from the last position. The PIN case shows the
        /// invalid-PIN dialog, and the re-login case asks to sign in again.
        /// </summary>
        private async Task StartEpisodeAsync(long? initialPlaybackPosition = null, bool? fromLastPosition = null)
        {
            try
            {
                // Uses the same episode URI request as the download path, so a PIN or sign-in
                // problem surfaces the same way for both.
                var result = await vodService.Videos.GetEpisodeUriAsync(viewModel.Episode.Id, viewModel.Pin);

                switch (result)
                {
                    case FailedVideoUriResult failedVideoUriResult:
                        // This is cleared for every failed result before the header is redrawn,
                        // so the header no longer shows the episode as starting.
                        isStartingEpisode = false;

                        // Any other failure reason posts nothing, so the header is not redrawn for
                        // it.
                        if (failedVideoUriResult.Reason == FailedVideoUriResultReason.PinInvalid)
                            View?.Post(ShowPinInvalid);
                        else if (failedVideoUriResult.Reason == FailedVideoUriResultReason.ReauthenticationNeeded)
                            View?.Post(ShowReauthenticateDialog);
                        break;
                    case SucceededVideoUriResult succeededVideoUriResult:
                        if (viewModel.HasRentalStarted == false)
                            viewModel.HasRentalStarted = true;

                        isStartingEpisode = false;
                        // Playback starts inside the posted work, after the header redraw. It is
                        // skipped together with the redraw when the fragment is not resumed.
                        View?.Post(() =>
                        {
                            if (!IsResumed)
                                return;

                            adapter.NotifyChanged(
                                items.Count(),
                                new Range(items.ToList().IndexOf(Item.Header),
                                    items.ToList().IndexOf(Item.Header)));
                            // The optional position and resume choice are passed through
                            // unchanged; StartEpisodePlayback decides whether the viewer must be
                            // asked.
                            StartEpisodePlayback(succeededVideoUriResult, initialPlaybackPosition, fromLastPosition);
                        });

                        break;
                }
            }
            catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.ServiceUnavailable)
            {
                // Same handling as the download path, but with the episode-failed texts.
                isStartingEpisode = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(
                        items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header),
                            items.ToList().IndexOf(Item.Header)));

                    new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(localizationService.Get("Views:Dialog:EpisodeFailed:Title"))
                        .SetMessage(localizationService.Get("Views:Dialog:EpisodeFailed:Message"))
                        .SetPositiveButton(localizationService.Get("Views:Dialog:EpisodeFailed:OkButton"),
                            (s, e) => { })
                        .Show()
                        .GetButton((int)DialogButtonType.Positive)
                        .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                });
            }
            catch (ServiceException exception)
            {
                isStartingEpisode = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(
                        items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header),
                            items.ToList().IndexOf(Item.Header)));
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, exception);
                });
            }
        }
        #endregion

        #region Private methods

        private async Task StartTrailerAsync(long? initialPlaybackPosition)
        {
            try
            {
                // The trailer belongs to the season, so it is requested by the season id. The
                // entered PIN is still sent with it.
                var result =
                    await vodService.Seasons.GetSeasonTrailerUriAsync(viewModel.Episode.Season.Id, viewModel.Pin);

                switch (result)
                {
                    case FailedVideoUriResult failedVideoUriResult:
                        if (failedVideoUriResult.Reason == FailedVideoUriResultReason.PinInvalid)
                        {
                            isStartingTrailer = false;

                            View?.Post(ShowPinInvalid);
                        }
                        else
                        {
                            // Any other reason gets no message, but the flag is cleared and the
                            // trailer entry redrawn, so the trailer can be started again.
                            isStartingTrailer = false;

                            View?.Post(() =>
                            {
                                if (!IsResumed)
                                    return;
                                // The bonus-video row has its own inner adapter, found at the same
                                // index as BonusVideos in items. The count is one more than the
                                // bonus videos because the trailer entry sits at position 0 before
                                // them. For example, 3 bonus videos give a count of 4 and a range
                                // of (0, 0), which redraws only the trailer entry.
                                innerAdapters[items.ToList().IndexOf(Item.BonusVideos)]
                                    .NotifyChanged(viewModel.SelectedSeason.BonusVideos.Count() + 1, new Range(0, 0));
                            });
                        }

                        break;
                    case SucceededVideoUriResult succeededVideoUriResult:
                        isStartingTrailer = false;
                        View?.Post(() =>
                        {
                            if (!IsResumed)
                                return;
                            adapter.NotifyChanged(
                                items.Count(),
                                new Range(items.ToList().IndexOf(Item.Header),
                                    items.ToList().IndexOf(Item.Header)));
                            // The trailer is recorded as the active playback, so the player's
                            // result restarts the trailer and not the episode.
                            viewModel.HasStartedEpisodePlayback = false;
                            viewModel.HasStartedTrailerPlayback = true;
                            viewModel.StartedBonusVideoPlaybackId = null;

                            // With a position the player seeks to it; without one the overload
                            // with no position is used. The media passed is the season rather than
                            // the episode.
                            if (initialPlaybackPosition.HasValue)
                                videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode.Season, succeededVideoUriResult, initialPlaybackPosition.Value);
                            else
                                videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode.Season, succeededVideoUriResult);
                        });

                        break;
                }
            }
            catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.ServiceUnavailable)
            {
                // An unavailable service shows the season-failed texts, since the trailer was
                // requested through the season.
                isStartingTrailer = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(
                        items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header),
                            items.ToList().IndexOf(Item.Header)));

                    new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(localizationService.Get("Views:Dialog:SeasonFailed:Title"))
                        .SetMessage(localizationService.Get("Views:Dialog:SeasonFailed:Message"))
                        .SetPositiveButton(localizationService.Get("Views:Dialog:SeasonFailed:OkButton"),
                            (s, e) => { })
                        .Show()
                        .GetButton((int)DialogButtonType.Positive)
                        .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                });
            }
            catch (ServiceException exception)
            {
                isStartingTrailer = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(
                        items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header),
                            items.ToList().IndexOf(Item.Header)));
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, exception);
                });
            }
        }
        #endregion

        #region Private methods

        private async Task ToggleWatchlistAsync()
        {
            try
            {
                // The watchlist calls return the new membership state, and IsOnWatchlist takes
                // that value directly. If the call throws, the assignment never happens and the
                // old state stays.
                if (viewModel.IsOnWatchlist)
                    viewModel.IsOnWatchlist =
                        await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(viewModel.Episode.Season.Series.Id);
                else
                    viewModel.IsOnWatchlist =
                        await vodService.Watchlist.AddSeriesToWatchlistAsync(viewModel.Episode.Season.Series.Id);

                // The flag is cleared before the header redraw, so the redrawn header reflects the
                // returned state.
                isTogglingWatchlist = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                });
            }
            catch (ServiceException exception)
            {
                // On failure only the alert is shown. The header is not redrawn, because
                // IsOnWatchlist was not changed.
                isTogglingWatchlist = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, exception);
                });
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Opens the player for the episode: at the given position, from the saved progress, or from
        /// the start. With saved progress and no choice made yet, the viewer is asked first. The
        /// episode is recorded as the active playback, and the next episode is looked up once its
        /// credits start.
        /// </summary>
        private void StartEpisodePlayback(SucceededVideoUriResult result, long? initialPlaybackPosition, bool? fromLastPosition)
        {
            // Start records the episode as the active playback and clears the trailer and
            // bonus-video markers. The player's later result can then tell which video was
            // playing.
            void Start(bool fromProgress)
            {
                viewModel.HasStartedEpisodePlayback = true;
                viewModel.HasStartedTrailerPlayback = false;
                viewModel.StartedBonusVideoPlaybackId = null;
                // Removing the handler before adding it keeps a single subscription when playback
                // is started more than once. Removing a handler that is not attached does nothing,
                // so the first call is also fine.
                videoPlaybackService.HasStartedCredits -= HasStartedCredits;
                videoPlaybackService.HasStartedCredits += HasStartedCredits;

                // An explicit position wins over fromProgress. When a position is given, the saved
                // progress is not used.
                if (initialPlaybackPosition.HasValue)
                    videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode, result, initialPlaybackPosition.Value);
                else if (fromProgress)
                    videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode, result, result.PlaybackProgress);
                else
                    videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode, result);
            }

            // The viewer is asked only when no position was given, the saved progress is below 1
            // and no choice came in. For example, with no position, progress 0.4 and no choice,
            // the dialog opens. With fromLastPosition true or false it is skipped.
            if (!initialPlaybackPosition.HasValue && result.PlaybackProgress < 1d && !fromLastPosition.HasValue)
            {
                // The dialog has no buttons. Dismissing it without picking an item starts nothing.
                new MaterialAlertDialogBuilder(Activity)
                    .SetTitle(localizationService.Get("Views:Dialog:PlaybackPosition:Title"))
                    .SetItems(new[]
                    {
                        localizationService.Get("Views:Dialog:PlaybackPosition:FromLastPositionButton"),
                        localizationService.Get("Views:Dialog:PlaybackPosition:FromStartButton")
                    }, (s, e) => Start(e.Which == 0))
                    .Show();
                return;
            }

            // With fromLastPosition true and progress 0.4, playback resumes from the progress.
            // With progress 1 or more, or with fromLastPosition false or null, it starts from the
            // beginning.
            Start(fromLastPosition == true && result.PlaybackProgress < 1d);
        }

        #endregion
        #region Types

        /// <summary>
        /// The row kinds of the details list. A row's position comes from its index in items, found
        /// with IndexOf, and not from the enum's numeric value.
        /// </summary>
        private enum Item
        {
            Header,
            Episodes,
            BonusVideos,
            Awards,
            Suggestions,
            Participants,
            Footer
        }

        #endregion
    }
}
