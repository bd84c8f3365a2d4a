/*
 * Starts the movie from the details page by asking the video service for a playable address with
 * the movie id and any PIN held by the view model, then doing the follow-up on the UI thread. Each
 * failure shows a dialog, either locally or through the navigation service's alert. A
 * reauthentication request can lead to the root reauthentication destination, and a success hands
 * the address to the playback service. Every path clears the shared isStartingMovie flag and
 * redraws the header row through the adapter. A success also records on the view model which kind
 * of playback was started. The starting position comes from an explicit position, the resume flag,
 * or the user's choice in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Genres;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    /// <summary>
    /// Subpage for movie details.
    /// </summary>
    public partial class MovieFragment : Fragment, IActivityResultCallback, IFragmentResultListener
    {
        /// <summary>
        /// Requests the playback URI and branches on its result: invalid PIN,
        /// reauthentication needed, success, or any other result as a generic failure. A
        /// ServiceException thrown while awaiting is shown through the navigation service's alert
        /// instead. Every branch hops to the UI thread because the await may resume off it.
        /// </summary>
        private async Task StartMovieAsync(long? initialPlaybackPosition = null, bool? fromLastPosition = null)
        {
            // Only ServiceException is caught here; any other exception type from the await leaves
            // this method unhandled.
            try
            {
                // The address is requested with the PIN entered for this start, if any.
                var videoUriResult = await vodService.Videos.GetMovieUriAsync(viewModel.Movie.Id, viewModel.Pin);

                // Every outcome ends this start, so the play action can be used again.
                isStartingMovie = false;

                // The property pattern matches a failed result only when its Reason is PinInvalid;
                // failed results with other reasons fall through to the later branches.
                if (videoUriResult is FailedVideoUriResult { Reason: FailedVideoUriResultReason.PinInvalid })
                {
                    Activity.RunOnUiThread(() =>
                    {
                        // The fragment may have been paused or left while the request was pending,
                        // so the UI work is skipped unless it is still resumed.
                        if (!IsResumed)
                        {
                            return;
                        }

                        // Redraws only the header row, because the range starts and ends at the
                        // header's index; for example, a header at index 0 gives Range(0, 0). If
                        // Item.Header were absent, IndexOf would give -1 for both ends.
                        adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                        // The OK button does nothing beyond dismissing. The button is tinted after
                        // Show because an Android alert dialog creates its buttons only when
                        // shown.
                        new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Dialog:PinInvalid:Title"))
                            .SetMessage(localizationService.Get("Views:Dialog:PinInvalid:Message"))
                            .SetPositiveButton(localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (s, e) => { })
                            .Show()
                            .GetButton((int)DialogButtonType.Positive)
                            .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    });
                }
                else if (videoUriResult is FailedVideoUriResult { Reason: FailedVideoUriResultReason.ReauthenticationNeeded })
                {
                    Activity.RunOnUiThread(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                        new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Reauthenticate:Title"))
                            .SetMessage(localizationService.Get("Views:Reauthenticate:ShortContent"))
                            .SetPositiveButton
                                (
                                    localizationService.Get("Views:Reauthenticate:OkButton"),
                                    (s, e) =>
                                    {
                                        // Marks on the view model, which outlives this dialog,
                                        // that the reauthentication was started for playback.
                                        viewModel.IsReauthenticatingForPlayback = true;

                                        Bundle bundle = new Bundle();
                                        // Passes this view model's InstanceId under the
                                        // ListenerInstanceId key, so the reauthentication
                                        // destination receives which page instance asked for it.
                                        bundle.SetValue<string>("ListenerInstanceId", viewModel.InstanceId);
                                        // Navigates on the root navigation host rather than this
                                        // fragment's own controller.
                                        Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_movie_to_reauthenticate_root, bundle);
                                    }
                                )
                            .Show()
                            .GetButton((int)DialogButtonType.Positive)
                            .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    });
                }
                else if (videoUriResult is SucceededVideoUriResult result)
                {
                    // A playable address starts the rental.
                    if (viewModel.HasRentalStarted == false)
                        viewModel.HasRentalStarted = true;

                    Activity.RunOnUiThread(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        // For age ratings, we could use content warnings, if available, otherwise age rating title
                        string indicatorTitle = null;
                        string indicatorSubtitle = null;
                        // Without a primary age rating, both indicator strings stay null and are
                        // passed to playback as null. With content warnings, the rating name is
                        // the title and the warnings are the subtitle. Without warnings, a
                        // localized age-rating label is the title and the rating name moves to the
                        // subtitle.
                        if (viewModel.Movie.PrimaryAgeRating != null)
                        {
                            if (viewModel.Movie.PrimaryAgeRating.ContentWarnings != null)
                            {
                                indicatorTitle = viewModel.Movie.PrimaryAgeRating.Name;
                                indicatorSubtitle = viewModel.Movie.PrimaryAgeRating.ContentWarnings;
                            }
                            else
                            {
                                indicatorTitle = localizationService.Get("Views:Playback:AgeRatingLabel");
                                indicatorSubtitle = viewModel.Movie.PrimaryAgeRating.Name;
                            }
                        }

                        // Unlike the failure branches, the header is redrawn before playback
                        // starts, once the resume check has run.
                        adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                        // The cases are checked in order: an explicit position wins, then resuming
                        // when fromLastPosition is true, then asking when it is null, and
                        // otherwise starting from the beginning. For example, progress 0.4 with
                        // fromLastPosition false starts from the beginning, and progress 1.0
                        // (fully watched) starts from the beginning without asking.
                        if (initialPlaybackPosition.HasValue)
                        {
                            // Every start path marks movie playback and clears the trailer and
                            // bonus-video markers, so the view model records only one kind of
                            // playback as started.
                            viewModel.HasStartedMoviePlayback = true;
                            viewModel.HasStartedTrailerPlayback = false;
                            viewModel.StartedBonusVideoPlaybackId = null;

                            // The explicit position is passed as a long value.
                            videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie, result, indicatorTitle, indicatorSubtitle, initialPlaybackPosition.Value);
                        }
                        else if (result.PlaybackProgress.HasValue && result.PlaybackProgress.Value < 1d && fromLastPosition == true)
                        {
                            viewModel.HasStartedMoviePlayback = true;
                            viewModel.HasStartedTrailerPlayback = false;
                            viewModel.StartedBonusVideoPlaybackId = null;
                            
                            // Here the progress value itself, a nullable double below 1, is passed
                            // as the position argument instead of an explicit long position.
                            videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie, result, indicatorTitle, indicatorSubtitle, result.PlaybackProgress);
                        }
                        else if (result.PlaybackProgress.HasValue && result.PlaybackProgress.Value < 1d && !fromLastPosition.HasValue)
                        {
                            // The list dialog has no buttons, so dismissing it without picking an
                            // item starts no playback.
                            new MaterialAlertDialogBuilder(Activity)
                                .SetTitle(localizationService.Get("Views:Dialog:PlaybackPosition:Title"))
                                .SetItems
                                    (
                                        new List<string>
                                        {
                                            localizationService.Get("Views:Dialog:PlaybackPosition:FromLastPositionButton"),
                                            localizationService.Get("Views:Dialog:PlaybackPosition:FromStartButton")
                                        }.ToArray(),
                                        (s, e) =>
                                        {
                                            // Index 0 is the first list item, resuming from the
                                            // last position; any other index starts from the
                                            // beginning without a position argument.
                                            if (e.Which == 0)
                                            {
                                                viewModel.HasStartedMoviePlayback = true;
                                                viewModel.HasStartedTrailerPlayback = false;
                                                viewModel.StartedBonusVideoPlaybackId = null;
                                                
                                                videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie, result, indicatorTitle, indicatorSubtitle, result.PlaybackProgress);
                                            }
                                            else
                                            {
                                                viewModel.HasStartedMoviePlayback = true;
                                                viewModel.HasStartedTrailerPlayback = false;
                                                viewModel.StartedBonusVideoPlaybackId = null;
                                                
                                                videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie, result, indicatorTitle, indicatorSubtitle);
                                            }
                                        }
                                    )
                                .Show();
                        }
                        else
                        {
                            // Reached when there is no progress, when the progress is 1 or more,
                            // or when fromLastPosition is false without an explicit position.
                            viewModel.HasStartedMoviePlayback = true;
                            viewModel.HasStartedTrailerPlayback = false;
                            viewModel.StartedBonusVideoPlaybackId = null;
                            
                            videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie, result, indicatorTitle, indicatorSubtitle);
                        }
                    });
                }
                else
                {
                    // Catches every remaining result: failed results with reasons other than the
                    // two above, and any result that is neither failed nor succeeded.
                    Activity.RunOnUiThread(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                        new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Dialog:PlaybackFailed:Title"))
                            .SetMessage(localizationService.Get("Views:Dialog:PlaybackFailed:Message"))
                            .SetPositiveButton(localizationService.Get("Views:Dialog:PlaybackFailed:OkButton"), (s, e) => { })
                            .Show()
                            .GetButton((int)DialogButtonType.Positive)
                            .SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    });
                }
            }
            catch (ServiceException e)
            {
                // The assignment inside the try is skipped when the await throws, so the flag must
                // be cleared here too.
                isStartingMovie = false;

                Activity.RunOnUiThread(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                    // The alert's content comes from the exception, tinted with the tenant's
                    // highlight color like the local dialogs.
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);
                });
            }
        }
    }
}
