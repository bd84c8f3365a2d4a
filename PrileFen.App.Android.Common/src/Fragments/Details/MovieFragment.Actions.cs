/*
 * Runs the movie details screen's actions: starting the trailer or a bonus video, toggling the
 * watchlist and starting a download. Each method awaits a VOD service call and clears its own
 * in-progress marker (isStartingTrailer, startingBonusVideoId, isTogglingWatchlist or
 * isStartingDownload) in the outcomes it handles. It then queues UI work with View.Post, so
 * nothing is shown once the view is gone. Most of that queued work also returns early unless the
 * fragment is resumed. Playback starts set view model flags that record which video is active,
 * then hand the resolved URI to videoPlaybackService with activityResultLauncher. Header refreshes
 * find the Header row by its position in items.
 */
namespace PrileFen.App.Android.Common.Fragments.Details;

using global::Android.Content;
using global::Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Bumptech.Glide;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Dialog;

using Navigation = AndroidX.Navigation.Navigation;
using Resource = _Microsoft.Android.Resource.Designer.Resource;

public partial class MovieFragment : Fragment, IFragmentResultListener
{
    /// <summary>
    /// Kinds of rows in the details list. Header refreshes pass the adapter the row count and
    /// Header's index in items, so a Header placed first gives index 0.
    /// </summary>
    private enum Item
    {
        Header,
        BonusVideos,
        Awards,
        Suggestions,
        Participants,
        Footer
    }

    /// <summary>
    /// Same flow as the movie start, but it uses the trailer link and the isStartingTrailer flag.
    /// Only a PIN failure gets a dialog here. The player is not given FromLastPosition.
    /// </summary>
    private async Task StartTrailerAsync(long? initialPlaybackPosition = null)
    {
        try
        {
            // The trailer URI is resolved for the current movie with the PIN held by the view
            // model. The result is either a failed or a succeeded subtype, and the switch below
            // picks by type.
            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieTrailerUriAsync(this.viewModel.Movie.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
                    switch (failedVideoUriResult.Reason)
                    {
                        // Any other failure reason leaves the switch without a message, but the
                        // flag is still cleared so the trailer can be started again.
                        default:

                            this.isStartingTrailer = false;

                            break;

                        // The flag is cleared before posting, so the trailer can be started again
                        // even when the view is gone or the fragment is paused and the dialog is
                        // dropped.
                        case FailedVideoUriResultReason.PinInvalid:

                            this.isStartingTrailer = false;

                            // The dialog is built and shown on the view's UI thread. Its positive
                            // button is coloured only after Show, once the dialog's buttons exist.
                            // Tapping the button just closes the dialog.
                            this.View?.Post(() =>
                            {
                                if (!this.IsResumed)
                                {
                                    return;
                                }

                                // Invalid PIN
                                new MaterialAlertDialogBuilder(this.Activity!)
                                    .SetTitle(this.localizationService.Get("Views:Dialog:PinInvalid:Title"))
                                    .SetMessage(this.localizationService.Get("Views:Dialog:PinInvalid:Message"))
                                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (_, _) =>
                                    {
                                        // nothing to do
                                    })
                                    .Show()
                                        .GetButton((int)DialogButtonType.Positive)!
                                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                            });

                            break;
                    }

                    break;

                case SucceededVideoUriResult succeededVideoUriResult:

                    // The starting flag is cleared as soon as a URI is resolved, before the player
                    // is actually launched in the posted work.
                    this.isStartingTrailer = false;

                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }

                        // The trailer is recorded as the active playback, so the player's result
                        // restarts the trailer and not the movie.
                        this.viewModel.HasStartedMoviePlayback = false;
                        this.viewModel.HasStartedTrailerPlayback = true;
                        // Clearing the bonus video id keeps an id from an earlier bonus playback
                        // from being taken as the active video.
                        this.viewModel.StartedBonusVideoPlaybackId = null;

                        // A position given by the caller goes to the StartPlayback overload that
                        // takes it. With null, the overload without a start position is used.
                        if (initialPlaybackPosition.HasValue)
                            this.videoPlaybackService.StartPlayback(this, this.activityResultLauncher, this.viewModel.Movie, succeededVideoUriResult, initialPlaybackPosition.Value);
                        else
                            this.videoPlaybackService.StartPlayback(this, this.activityResultLauncher, this.viewModel.Movie, succeededVideoUriResult);
                    });
                    break;
            }
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnknownError)
        {
            this.isStartingTrailer = false;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
        catch (ServiceException e)
        {
            this.isStartingTrailer = false;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }

    /// <summary>
    /// Resolves and plays the bonus video whose id the caller stored in startingBonusVideoId.
    /// Failure handling matches the trailer flow, and clearing startingBonusVideoId marks the start
    /// as finished.
    /// </summary>
    private async Task StartBonusVideoAsync(long? initialPlaybackPosition = null)
    {
        try
        {
            // startingBonusVideoId must match a bonus video of the movie. With no match,
            // FirstOrDefault gives null and reading bonusVideo.Id on the next line throws a
            // NullReferenceException. The catch clauses below handle only ServiceException.
            BonusVideo bonusVideo = this.viewModel.Movie.BonusVideos.FirstOrDefault(bonusVideo => bonusVideo.Id == this.startingBonusVideoId)!;

            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieBonusVideoUriAsync(this.viewModel.Movie.Id, bonusVideo.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
                    switch (failedVideoUriResult.Reason)
                    {
                        // Failure reasons other than an invalid PIN clear the id without showing
                        // anything.
                        default:

                            this.startingBonusVideoId = null;

                            break;

                        // An invalid PIN clears the id before the dialog is posted, so the user
                        // can pick a bonus video again.
                        case FailedVideoUriResultReason.PinInvalid:

                            this.startingBonusVideoId = null;

                            this.View?.Post(() =>
                            {
                                if (!this.IsResumed)
                                {
                                    return;
                                }

                                // Invalid PIN
                                new MaterialAlertDialogBuilder(this.Activity!)
                                    .SetTitle(this.localizationService.Get("Views:Dialog:PinInvalid:Title"))
                                    .SetMessage(this.localizationService.Get("Views:Dialog:PinInvalid:Message"))
                                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (_, _) =>
                                    {
                                        // nothing to do
                                    })
                                    .Show()
                                        .GetButton((int)DialogButtonType.Positive)!
                                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                            });

                            break;
                    }

                    break;

                case SucceededVideoUriResult succeededVideoUriResult:

                    // startingBonusVideoId is cleared here, but the posted work still has the id
                    // through the captured bonusVideo.
                    this.startingBonusVideoId = null;

                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }

                        this.viewModel.HasStartedMoviePlayback = false;
                        this.viewModel.HasStartedTrailerPlayback = false;
                        // Only the bonus video's id is recorded; the movie and trailer flags are
                        // cleared. This mirrors the trailer flow, so the player's result refers to
                        // this bonus video.
                        this.viewModel.StartedBonusVideoPlaybackId = bonusVideo.Id;

                        if (initialPlaybackPosition.HasValue)
                            this.videoPlaybackService.StartPlayback(this, this.activityResultLauncher, this.viewModel.Movie, succeededVideoUriResult, initialPlaybackPosition.Value);
                        else
                            this.videoPlaybackService.StartPlayback(this, this.activityResultLauncher, this.viewModel.Movie, succeededVideoUriResult);
                    });
                    break;
            }
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnknownError)
        {
            // As in the trailer flow, both catch clauses clear the marker and post the service
            // alert without checking IsResumed.
            this.startingBonusVideoId = null;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
        catch (ServiceException e)
        {
            this.startingBonusVideoId = null;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }

    /// <summary>
    /// The current IsOnWatchlist value decides whether to remove or add. The service's return value
    /// becomes the new state, so if IsOnWatchlist is true and RemoveMovieFromWatchlistAsync returns
    /// true, the movie stays marked.
    /// </summary>
    private async Task ToggleWatchlistAsync()
    {
        try
        {
            if (this.viewModel.IsOnWatchlist)
            {
                this.viewModel.IsOnWatchlist = await this.vodService.Watchlist.RemoveMovieFromWatchlistAsync(this.viewModel.Movie.Id);
            }
            else
            {
                this.viewModel.IsOnWatchlist = await this.vodService.Watchlist.AddMovieToWatchlistAsync(this.viewModel.Movie.Id);
            }

            // The toggle flag is cleared only after the service call returns, so it stays set for
            // the whole round trip.
            this.isTogglingWatchlist = false;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                {
                    return;
                }

                // Only the Header row is refreshed: both ends of the range are Header's index.
                // With items Header, Awards, Footer this passes count 3 and range (0, 0).
                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            });
        }
        catch (ServiceException e)
        {
            // On a service error IsOnWatchlist keeps its old value, because the assignment never
            // ran.
            this.isTogglingWatchlist = false;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }

    /// <summary>
    /// Resolves the full movie URI with the PIN and hands it to downloadsService.
    /// isStartingDownload stays set until the download service returns or a handled failure occurs,
    /// and the header is refreshed after each outcome that clears it.
    /// </summary>
    private async Task StartDownloadAsync()
    {
        try
        {
            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieUriAsync(this.viewModel.Movie.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
                    // Only PinInvalid and ReauthenticationNeeded have cases here. Any other reason
                    // matches neither case and leaves isStartingDownload set, with nothing
                    // refreshed.
                    switch (failedVideoUriResult.Reason)
                    {
                        case FailedVideoUriResultReason.PinInvalid:

                            this.isStartingDownload = false;

                            this.View?.Post(() =>
                            {
                                if (!this.IsResumed)
                                {
                                    return;
                                }

                                // The Header row is re-bound before the dialog opens, after
                                // isStartingDownload has been cleared.
                                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));

                                // Invalid PIN
                                new MaterialAlertDialogBuilder(this.Activity!)
                                    .SetTitle(this.localizationService.Get("Views:Dialog:PinInvalid:Title"))
                                    .SetMessage(this.localizationService.Get("Views:Dialog:PinInvalid:Message"))
                                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (_, _) =>
                                    {
                                        // nothing to do
                                    })
                                    .Show()
                                        .GetButton((int)DialogButtonType.Positive)!
                                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                            });

                            break;

                        // Each case clears the flag, re-binds the header, then shows a dialog
                        // whose button goes to the reauthentication screen.
                        case FailedVideoUriResultReason.ReauthenticationNeeded:

                            this.isStartingDownload = false;

                            this.View?.Post(() =>
                            {
                                if (!this.IsResumed)
                                {
                                    return;
                                }

                                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));

                                // Reauthentication required
                                new MaterialAlertDialogBuilder(this.Activity!)
                                    .SetTitle(this.localizationService.Get("Views:Reauthenticate:Title"))
                                    .SetMessage(this.localizationService.Get("Views:Reauthenticate:ShortContent"))
                                    .SetPositiveButton(this.localizationService.Get("Views:Reauthenticate:OkButton"), (_, _) =>
                                    {
                                        // This marks the sign-in as requested for a download,
                                        // which is separate from IsReauthenticatingForPlayback
                                        // used by playback.
                                        this.viewModel.IsReauthenticatingForDownload = true;

                                        // The bundle carries the view model's InstanceId under
                                        // ListenerInstanceId. Navigation then goes through the
                                        // root nav host to the reauthenticate destination.
                                        Bundle bundle = new();
                                        bundle.SetValue("ListenerInstanceId", this.viewModel.InstanceId);

                                        Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_reauthenticate_root, bundle);
                                    })
                                    .Show()
                                        .GetButton((int)DialogButtonType.Positive)!
                                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                            });
                            break;
                    }

                    break;

                case SucceededVideoUriResult succeededVideoUriResult:

                    // Only a false HasRentalStarted is changed to true once a download URI has
                    // been resolved.
                    if (this.viewModel.HasRentalStarted == false)
                    {
                        this.viewModel.HasRentalStarted = true;
                    }

                    // The download is awaited before the flag is cleared. A ServiceException
                    // thrown here goes to the same catch clauses as the URI request, and on
                    // success the returned download is kept on the view model.
                    this.viewModel.Download = await this.downloadsService.StartDownloadAsync(this, this.viewModel.Movie, succeededVideoUriResult);

                    this.isStartingDownload = false;

                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }

                        this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
                    });

                    break;
            }
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnknownError)
        {
            this.isStartingDownload = false;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                {
                    return;
                }

                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));

                new MaterialAlertDialogBuilder(this.Activity!)
                    .SetTitle(this.localizationService.Get("Views:Dialog:DownloadFailed:Title"))
                    .SetMessage(this.localizationService.Get("Views:Dialog:DownloadFailed:Message"))
                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:DownloadFailed:OkButton"), (_, _) =>
                    {
                        // nothing to do
                    })
                    .Show()
                        .GetButton((int)DialogButtonType.Positive)!
                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
            });
        }
        catch (ServiceException e)
        {
            // Other ServiceException kinds re-bind the header and then show the generic alert
            // through navigationService. This path also checks IsResumed first.
            this.isStartingDownload = false;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                {
                    return;
                }

                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }
}
