namespace PrileFen.App.Android.Common.Fragments.Details;

using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Text;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Bumptech.Glide;
using PrileFen.App.Android.Common.Services.Adapters;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Comments;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Dialog;

using Resource = _Microsoft.Android.Resource.Designer.Resource;

public partial class MovieFragment : Fragment, IFragmentResultListener
{
    /// <summary>
    /// Rows of the details list. NotifyChanged locates the Header row by its position in
    /// this.items, so the refresh calls depend on Header being present there.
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
    /// Fetches the movie's stream link for the current PIN, then either opens the player or shows
    /// why it cannot. In every outcome, including both catch blocks, isStartingMovie is reset to
    /// false so the play action can be used again. The two optional values are passed to the player
    /// unchanged, and null is allowed.
    /// </summary>
    private async Task StartMovieStreamAsync(long? initialPlaybackPosition = null, bool? fromLastPosition = null)
    {
        try
        {
            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieUriAsync(this.viewModel.Movie.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
                    switch (failedVideoUriResult.Reason)
                    {
                        case FailedVideoUriResultReason.PinInvalid:

                            // The flag is cleared on the calling thread before the dialog is
                            // queued. That way the play action is available again even if the
                            // dialog never shows because the view is gone or the fragment is no
                            // longer resumed.
                            this.isStartingMovie = false;

                            // UI work is queued on the view. If the view is already null, nothing
                            // is shown and only the flag reset above takes effect.
                            this.View?.Post(() =>
                            {
                                // Dialogs and navigation need a foreground Activity. If the user
                                // has left the screen while the link was loading, the result is
                                // dropped without notice.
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

                        case FailedVideoUriResultReason.ReauthenticationRequired:

                            this.isStartingMovie = false;

                            this.View?.Post(() =>
                            {
                                if (!this.IsResumed)
                                {
                                    return;
                                }

                                // Reauthentication required
                                new MaterialAlertDialogBuilder(this.Activity!)
                                    .SetTitle(this.localizationService.Get("Views:Reauthenticate:Title"))
                                    .SetMessage(this.localizationService.Get("Views:Reauthenticate:ShortContent"))
                                    .SetPositiveButton(this.localizationService.Get("Views:Reauthenticate:OkButton"), async (_, _) =>
                                    {
                                        // This records that sign-in was requested for viewing
                                        // rather than for a download, before this screen is left
                                        // for the sign-in flow.
                                        this.viewModel.IsReauthenticatingForMovieViewing = true;

                                        Bundle bundle = new();
                                        // The sign-in screen gets this view model's InstanceId so
                                        // that its result can be sent back to this listener.
                                        bundle.SetValue("ListenerInstanceId", this.viewModel.InstanceId);

                                        this.Activity!.FindNavController(Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_reauthenticate_root, bundle);
                                    })
                                    .Show()
                                        .GetButton((int)DialogButtonType.Positive)!
                                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                            });
                            break;
                    }

                    break;

                case SucceededVideoUriResult succeededVideoUriResult:

                    // The rental counts as started once a playable link has been returned, even if
                    // the player is never reached.
                    if (this.viewModel.HasRentalStarted == false)
                    {
                        this.viewModel.HasRentalStarted = true;
                    }

                    this.isStartingMovie = false;

                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }

                        // These handlers are registered before navigating, so the player can
                        // report the finish and the playback position back to this view model.
                        // Each successful start adds them again.
                        this.viewModel.PlayableItemFinishedPlayingCompleteHandlers.Add(this.PlayableItemFinishedPlayingCompleteHandler);
                        this.viewModel.PlayableItemFinishedPlayingBeforeCompleteHandlers.Add(this.PlayableItemFinishedPlayingBeforeCompleteHandler);
                        this.viewModel.PlayableItemPlaybackPositionHandlers.Add(this.PlaybackPositionHandler);

                        Bundle bundle = new();
                        bundle.SetValue("VideoId", this.viewModel.Movie.Id);
                        bundle.SetValue("VideoTitle", this.viewModel.Movie.Title);
                        bundle.SetValue("Url", succeededVideoUriResult.Uri);
                        bundle.SetValue("HighlightColor", this.viewModel.Tenant.HighlightColor);
                        bundle.SetValue("StillUrl", this.viewModel.Movie.StillUrl);
                        bundle.SetValue("IsLive", false);
                        // Both values may be null. The player receives them as they were passed to
                        // this method.
                        bundle.SetValue("InitialPlaybackPosition", initialPlaybackPosition);
                        bundle.SetValue("FromLastPosition", fromLastPosition);
                        bundle.SetValue("ListenerInstanceId", this.viewModel.InstanceId);

                        this.Activity!.FindNavController(Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_movie_player_root, bundle);
                    });
                    break;
            }
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnexpectedStatusCode)
        {
            this.isStartingMovie = false;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
        catch (ServiceException e)
        {
            this.isStartingMovie = false;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }

    /// <summary>
    /// Same flow as the movie start, but it uses the trailer link and the isStartingTrailer flag.
    /// Only a PIN failure gets a dialog here. The player registers only the position handler and is
    /// not given FromLastPosition.
    /// </summary>
    private async Task StartMovieTrailerStreamAsync(long? initialPlaybackPosition = null)
    {
        try
        {
            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieTrailerUriAsync(this.viewModel.Movie.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
                    switch (failedVideoUriResult.Reason)
                    {
                        // Any other failure reason leaves the switch without a message. The flag
                        // is still cleared only in this case, in the success case and in the catch
                        // blocks.
                        case FailedVideoUriResultReason.PinInvalid:

                            this.isStartingTrailer = false;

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

                    this.isStartingTrailer = false;

                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }

                        // Only the playback position is reported back for a trailer. The finish
                        // handlers are registered only for the movie itself.
                        this.viewModel.PlayableItemPlaybackPositionHandlers.Add(this.PlaybackPositionHandler);

                        Bundle bundle = new();
                        bundle.SetValue("VideoId", this.viewModel.Movie.Id);
                        bundle.SetValue("VideoTitle", this.viewModel.Movie.Title);
                        bundle.SetValue("Url", succeededVideoUriResult.Uri);
                        bundle.SetValue("HighlightColor", this.viewModel.Tenant.HighlightColor);
                        bundle.SetValue("StillUrl", this.viewModel.Movie.StillUrl);
                        bundle.SetValue("IsLive", false);
                        bundle.SetValue("InitialPlaybackPosition", initialPlaybackPosition);
                        bundle.SetValue("ListenerInstanceId", this.viewModel.InstanceId);

                        this.Activity!.FindNavController(Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_trailer_player, bundle);
                    });
                    break;
            }
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnexpectedStatusCode)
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
    /// Starts the bonus clip whose Id is held in startingBonusVideoId. A non-null value for that
    /// field also marks a start as in progress, and every outcome that clears it sets it back to
    /// null.
    /// </summary>
    private async Task StartBonusVideoStreamAsync(long? initialPlaybackPosition = null)
    {
        try
        {
            // The clip is looked up by the Id chosen before this call, so the value has to be set
            // before this method runs.
            BonusVideo bonusVideo = this.viewModel.Movie.BonusVideos.FirstOrDefault(bonusVideo => bonusVideo.Id == this.startingBonusVideoId)!;

            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieBonusVideoUriAsync(this.viewModel.Movie.Id, bonusVideo.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
                    switch (failedVideoUriResult.Reason)
                    {
                        case FailedVideoUriResultReason.PinInvalid:

                            // Setting the Id to null is the bonus-clip counterpart of clearing
                            // isStartingMovie. It allows the next clip start.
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

                    this.startingBonusVideoId = null;

                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }

                        this.viewModel.PlayableItemPlaybackPositionHandlers.Add(this.PlaybackPositionHandler);

                        Bundle bundle = new();
                        bundle.SetValue("VideoId", this.viewModel.Movie.Id);
                        bundle.SetValue("VideoTitle", this.viewModel.Movie.Title);
                        bundle.SetValue("Url", succeededVideoUriResult.Uri);
                        bundle.SetValue("HighlightColor", this.viewModel.Tenant.HighlightColor);
                        bundle.SetValue("StillUrl", this.viewModel.Movie.StillUrl);
                        bundle.SetValue("IsLive", false);
                        bundle.SetValue("InitialPlaybackPosition", initialPlaybackPosition);
                        bundle.SetValue("ListenerInstanceId", this.viewModel.InstanceId);

                        this.Activity!.FindNavController(Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_bonus_video_player, bundle);
                    });
                    break;
            }
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnexpectedStatusCode)
        {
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
    /// Flips the watchlist state on the server. The view model takes whatever state the service
    /// returns instead of assuming the flip worked.
    /// </summary>
    private async Task ToggleWatchlistAsync()
    {
        try
        {
            if (this.viewModel.IsOnWatchlist)
            {
                // The service call's return value becomes the new IsOnWatchlist, so the header
                // shows the state the server reported.
                this.viewModel.IsOnWatchlist = await this.vodService.Watchlist.RemoveMovieFromWatchlistAsync(this.viewModel.Movie.Id);
            }
            else
            {
                this.viewModel.IsOnWatchlist = await this.vodService.Watchlist.AddMovieToWatchlistAsync(this.viewModel.Movie.Id);
            }

            // The flag is cleared after the state has been stored, so a second tap works from the
            // updated value.
            this.isTogglingWatchlist = false;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                {
                    return;
                }

                // Only the Header row is refreshed, because it holds the watchlist state. For
                // example, with items Header, BonusVideos, Footer the call gets count 3 and the
                // range (0, 0).
                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            });
        }
        catch (ServiceException e)
        {
            this.isTogglingWatchlist = false;

            this.View?.Post(() =>
            {
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }

    /// <summary>
    /// Fetches the same movie link as playback and hands it to the downloads service. Every outcome
    /// clears isStartingDownload and redraws the Header row, so its download control leaves the
    /// in-progress look.
    /// </summary>
    private async Task StartDownloadAsync()
    {
        try
        {
            VideoUriResult videoUriResult = await this.vodService.Videos.GetMovieUriAsync(this.viewModel.Movie.Id, this.viewModel.Pin);

            switch (videoUriResult)
            {
                case FailedVideoUriResult failedVideoUriResult:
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

                                // The Header row is redrawn before the dialog so that the download
                                // control reflects the cleared isStartingDownload.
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

                        case FailedVideoUriResultReason.ReauthenticationRequired:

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
                                        // which is separate from IsReauthenticatingForMovieViewing
                                        // used by playback.
                                        this.viewModel.IsReauthenticatingForDownload = true;

                                        Bundle bundle = new();
                                        bundle.SetValue("ListenerInstanceId", this.viewModel.InstanceId);

                                        this.Activity!.FindNavController(Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_reauthenticate_root, bundle);
                                    })
                                    .Show()
                                        .GetButton((int)DialogButtonType.Positive)!
                                        .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                            });
                            break;
                    }

                    break;

                case SucceededVideoUriResult succeededVideoUriResult:

                    // As with playback, getting a link starts the rental even if the download
                    // itself fails later.
                    if (this.viewModel.HasRentalStarted == false)
                    {
                        this.viewModel.HasRentalStarted = true;
                    }

                    // Download is stored before the flag is cleared and the header is redrawn, so
                    // the refresh shows the new download. If this call throws a ServiceException,
                    // one of the catch blocks below handles it.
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
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.UnexpectedStatusCode)
        {
            this.isStartingDownload = false;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                {
                    return;
                }

                // For an unexpected status code the user sees a download-specific message instead
                // of the generic alert that the other ServiceException branch shows.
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
            this.isStartingDownload = false;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                {
                    return;
                }

                // The row is redrawn before the alert, just as in the other failure branches.
                this.adapter.NotifyChanged(this.items.Count(), new(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
                this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
            });
        }
    }
}
