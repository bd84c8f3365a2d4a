using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using PrileFen.App.Android.Common;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Analytics;
using PrileFen.App.Android.Common.Services.Analytics.Events;
using PrileFen.App.Android.Common.Services.Authentication;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.Views.Details;
using PrileFen.App.Android.Common.Views.Shares;
using PrileFen.App.Android.Common.Views.Video;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Authentication;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Episodes;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Users;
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
        /// This requests the episode's stream URI with the current PIN and then hands it to the
        /// downloads service. A PIN failure, a re-login requirement, a lost connection and any
        /// other service error each clear isStartingDownload and refresh the header row. Failure
        /// reasons other than PIN and re-login only fall through to the break, with no refresh.
        /// </summary>
        private async Task StartDownloadAsync()
        {
            try
            {
                var result = await vodService.Videos.GetEpisodeUriAsync(viewModel.Episode.Id, viewModel.Pin);

                switch (result)
                {
                    case FailedVideoUriResult failedVideoUriResult:
                        if (failedVideoUriResult.Reason == FailedVideoUriResultReason.Pin)
                        {
                            // The in-progress flag is cleared before posting, so the refreshed
                            // header no longer reads it as busy and a new tap can start another
                            // attempt.
                            isStartingDownload = false;

                            // The result arrives after an await and may not be on the UI thread,
                            // so work that touches views is posted to the view's queue. If the
                            // view is already gone, View is null and nothing is posted.
                            View?.Post(() =>
                            {
                                // A posted callback can run after the fragment has left the
                                // resumed state. In that case the refresh and the dialog are
                                // skipped, so no dialog is shown over a screen the user has left.
                                if (!IsResumed)
                                    return;

                                // The header row is refreshed before the dialog opens so that it
                                // stops showing the download as starting. The range is that row's
                                // own index twice, so only that single row is redrawn.
                                adapter.NotifyChanged(
                                    items.Count(),
                                    new Range(items.ToList().IndexOf(Item.Header),
                                        items.ToList().IndexOf(Item.Header)));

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
                        else if (failedVideoUriResult.Reason == FailedVideoUriResultReason.Reauthenticate)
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
                                            // This marks that the re-login was started by a
                                            // download. When the user comes back, the fragment can
                                            // use it to tell this case apart from a re-login
                                            // started elsewhere.
                                            viewModel.IsReauthenticatingForDownload = true;

                                            var arguments = new Bundle();
                                            // The re-login destination receives this fragment's
                                            // view-model instance id. Its result can then be
                                            // routed back to this listener through
                                            // IFragmentResultListener.
                                            arguments.SetValue("ListenerInstanceId", viewModel.InstanceId);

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
                        // Once a URI has been returned, the rental counts as started. The flag
                        // only moves from false to true here and is never reset.
                        if (viewModel.HasRentalStarted == false)
                            viewModel.HasRentalStarted = true;

                        // isStartingDownload is cleared only after the download has been
                        // registered, so the header keeps its busy state for the whole hand-off.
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
            catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.NoConnection)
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
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, exception);
                });
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// This works like the download path, but a success opens the player, passing the start
        /// position and whether to resume from the last position. The PIN and re-login cases only
        /// refresh the header here, and the re-login case then opens the re-login screen.
        /// </summary>
        private async Task StartEpisodeAsync(long? initialPlaybackPosition, bool? fromLastPosition)
        {
            try
            {
                var result = await vodService.Videos.GetEpisodeUriAsync(viewModel.Episode.Id, viewModel.Pin);

                switch (result)
                {
                    case FailedVideoUriResult failedVideoUriResult:
                        if (failedVideoUriResult.Reason == FailedVideoUriResultReason.Pin)
                            View?.Post(() =>
                            {
                                if (!IsResumed)
                                    return;

                                adapter.NotifyChanged(
                                    items.Count(),
                                    new Range(items.ToList().IndexOf(Item.Header),
                                        items.ToList().IndexOf(Item.Header)));
                            });
                        else if (failedVideoUriResult.Reason == FailedVideoUriResultReason.Reauthenticate)
                            View?.Post(() =>
                            {
                                if (!IsResumed)
                                    return;

                                adapter.NotifyChanged(
                                    items.Count(),
                                    new Range(items.ToList().IndexOf(Item.Header),
                                        items.ToList().IndexOf(Item.Header)));
                                navigationService.ShowReauthenticate(this);
                            });

                        // This is cleared for every failed result, including reasons that post
                        // nothing.
                        isStartingEpisode = false;
                        break;
                    case SucceededVideoUriResult succeededVideoUriResult:
                        if (viewModel.HasRentalStarted == false)
                            viewModel.HasRentalStarted = true;

                        // The flag is cleared before the post so the header no longer shows the
                        // episode as starting by the time the player opens.
                        isStartingEpisode = false;
                        View?.Post(() =>
                        {
                            if (!IsResumed)
                                return;

                            adapter.NotifyChanged(
                                items.Count(),
                                new Range(items.ToList().IndexOf(Item.Header),
                                    items.ToList().IndexOf(Item.Header)));
                            navigationService.ShowPlayback(this, viewModel.Tenant.HighlightColor,
                                PlayerActivity.StartBehavior.StartVideo(succeededVideoUriResult,
                                    initialPlaybackPosition, fromLastPosition,
                                    analyticsService.EpisodePlayerScreen));
                        });

                        break;
                }
            }
            catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.NoConnection)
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

        /// <summary>
        /// This requests the trailer of the episode's season instead of the episode itself. It uses
        /// the same PIN, and a success opens the player in trailer mode at the given position.
        /// </summary>
        private async Task StartTrailerAsync(long? initialPlaybackPosition)
        {
            try
            {
                var result =
                    await vodService.Seasons.GetSeasonTrailerUriAsync(viewModel.Episode.Season.Id, viewModel.Pin);

                switch (result)
                {
                    case FailedVideoUriResult failedVideoUriResult:
                        if (failedVideoUriResult.Reason == FailedVideoUriResultReason.Pin)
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
                            navigationService.ShowPlayback(this, viewModel.Tenant.HighlightColor,
                                PlayerActivity.StartBehavior.StartTrailer(succeededVideoUriResult,
                                    initialPlaybackPosition));
                        });

                        break;
                }
            }
            catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.NoConnection)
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

        /// <summary>
        /// This toggles the series behind this episode, not the episode itself. IsOnWatchlist takes
        /// the value returned by the service rather than being flipped locally, so the UI follows
        /// what the server reports.
        /// </summary>
        private async Task ToggleWatchlistAsync()
        {
            try
            {
                if (viewModel.IsOnWatchlist)
                    viewModel.IsOnWatchlist =
                        await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(viewModel.Episode.Season.Series.Id);
                else
                    viewModel.IsOnWatchlist =
                        await vodService.Watchlist.AddSeriesToWatchlistAsync(viewModel.Episode.Season.Series.Id);

                isTogglingWatchlist = false;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    // The link text must be updated before the header row is redrawn, or the row
                    // would show the old label.
                    headerView.BonusLinkText = localizationService.Get(viewModel.IsOnWatchlist
                        ? "Views:Series:RemoveFromWatchlist"
                        : "Views:Series:AddToWatchlist");

                    adapter.NotifyChanged(items.Count(),
                        new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                });
            }
            catch (ServiceException exception)
            {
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
        #region Types

        /// <summary>
        /// These are the rows of the detail list. NotifyChanged finds a row by its index in items,
        /// so only the rows present in items take part in the lookup.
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
