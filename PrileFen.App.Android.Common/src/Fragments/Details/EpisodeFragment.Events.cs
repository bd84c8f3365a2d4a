/*
 * Handles callbacks for the episode details screen: watchlist changes on suggestion items, a
 * failed load, PIN dialogs for the trailer and bonus videos, and the outcome of fetching a bonus
 * video's stream address. Work that may finish off the UI thread is posted with RunOnUiThread.
 * There, item state is updated first, and list rebinding and dialogs are skipped while the
 * fragment is not resumed. Rows are found by taking a section's index in items as the key into
 * innerAdapters, then notifying one cell through a Range whose start and end are equal. The PIN
 * handlers store the entered PIN, mark the pending start, rebind the tapped cell and run the start
 * on a background task. For bonus videos, StartBonusVideoAsync clears that mark on every result
 * and on a ServiceException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Videos;
using AndroidX.Navigation;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Dialog;
using static PrileFen.App.Android.Common.Resource;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener, IActivityResultCallback
    {
        /// <summary>
        /// Receives the watchlist outcome for a suggestion. On the UI thread, the flag is written
        /// and the busy state cleared even when the fragment is paused, so the value is right when
        /// the list is next bound. The two branches differ only in the value written.
        /// </summary>
        private void OnWatchlistElementStateChanged(IContentItem contentItem, bool isOnWatchlist)
        {
            if (isOnWatchlist)
            {
                RequireActivity().RunOnUiThread(() =>
                {
                    contentItem.IsOnWatchlist = true;
                    contentItem.IsChangingState = false;
                    // Returning here only skips touching views while the fragment is not resumed;
                    // the model change above has already been applied.
                    if (!IsResumed)
                    {
                        return;
                    }
                    // The suggestions section's position in items is the key of its inner adapter,
                    // so a rebind happens only when an adapter is registered under that position.
                    if (innerAdapters.ContainsKey(items.ToList().IndexOf(Item.Suggestions)))
                    {
                        // NotifyChanged gets the total suggestion count and a one-item range at
                        // the item's index, for example Range(2, 2) for the third suggestion.
                        innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged(viewModel.Episode.Suggestions.Count, new Range(viewModel.Episode.Suggestions.IndexOf(contentItem), viewModel.Episode.Suggestions.IndexOf(contentItem)));
                    }
                });
            }
            else
            {
                RequireActivity().RunOnUiThread(() =>
                {
                    contentItem.IsOnWatchlist = false;
                    contentItem.IsChangingState = false;
                    if (!IsResumed)
                    {
                        return;
                    }
                    if (innerAdapters.ContainsKey(items.ToList().IndexOf(Item.Suggestions)))
                    {
                        innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged(viewModel.Episode.Suggestions.Count, new Range(viewModel.Episode.Suggestions.IndexOf(contentItem), viewModel.Episode.Suggestions.IndexOf(contentItem)));
                    }
                });
            }
        }

        /// <summary>
        /// Used when a watchlist change did not go through. Only the busy flag is cleared, so
        /// IsOnWatchlist keeps its earlier value and the cell is redrawn in that state.
        /// </summary>
        private void OnWatchlistElementChangingFailed(IContentItem contentItem)
        {
            RequireActivity().RunOnUiThread(() =>
            {
                contentItem.IsChangingState = false;
                if (!IsResumed)
                {
                    return;
                }
                if (innerAdapters.ContainsKey(items.ToList().IndexOf(Item.Suggestions)))
                {
                    innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged(viewModel.Episode.Suggestions.Count, new Range(viewModel.Episode.Suggestions.IndexOf(contentItem), viewModel.Episode.Suggestions.IndexOf(contentItem)));
                }
            });
        }

        /// <summary>
        /// On a failed load, the header row is rebound with the outer list's count as the total,
        /// then ShowAlert reports the exception, receiving the tenant's highlight color.
        /// </summary>
        private void OnLoadFailedEvent(ServiceException e)
        {
            RequireActivity().RunOnUiThread(() =>
            {
                if (!IsResumed)
                {
                    return;
                }
                adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);
            });
        }

        /// <summary>
        /// The trailer takes slot 0 of the bonus list, so the count passed is the number of bonus
        /// videos plus one and only cell 0 is rebound. isStartingTrailer is set before that rebind.
        /// </summary>
        private void OnTrailerPinConfirmed(TextInputEditText textInputEditText)
        {
            viewModel.Pin = textInputEditText.Text;
            isStartingTrailer = true;
            innerAdapters[items.ToList().IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.SelectedSeason.BonusVideos.Count() + 1, new Range(0, 0));
            // The start runs off the UI thread, and the returned task is not awaited, so the
            // handler returns at once.
            Task.Run(async () => await StartTrailerAsync(null));
        }

        private void OnBonusVideoPinConfirmed(TextInputEditText textInputEditText, BonusVideo bonusVideo, int position)
        {
            viewModel.Pin = textInputEditText.Text;
            startingBonusVideoId = bonusVideo.Id;
            // This local hides the outer adapter field; it is the bonus list's inner adapter.
            var adapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
            // The count mirrors the inner list: bonus videos plus one when the selected season has
            // an active trailer. With 3 bonus videos and an active trailer, offset is 4. The
            // caller's position is used as given.
            var offset = viewModel.SelectedSeason.BonusVideos.Count();
            var hasTrailer = viewModel.SelectedSeason.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value;
            if (hasTrailer)
            {
                offset += 1;
            }
            adapter.NotifyChanged(offset, new Range(position, position));
            Task.Run(async () => await StartBonusVideoAsync(bonusVideo));
        }

        /// <summary>
        /// The positive button is enabled only while the field holds a non-whitespace character, so
        /// an empty or blank PIN such as three spaces cannot be confirmed.
        /// </summary>
        private static void OnPinTextChanged(TextInputEditText textInputEditText, AlertDialog dialog)
        {
            if (string.IsNullOrWhiteSpace(textInputEditText.Text))
            {
                dialog.GetButton((int)DialogButtonType.Positive).Enabled = false;
            }
            else
            {
                dialog.GetButton((int)DialogButtonType.Positive).Enabled = true;
            }
        }
        
        /// <summary>
        /// Fetches one bonus video's stream address using the stored PIN. Then, on the UI thread,
        /// it rebinds that video's cell and either starts playback or reports why it could not.
        /// When initialPlaybackPosition is given, it is passed on to StartPlayback.
        /// </summary>
        private async Task StartBonusVideoAsync(BonusVideo bonusVideo, long? initialPlaybackPosition = null)
        {
            try
            {
                // The season id, the bonus video id and the last confirmed PIN are sent. The type
                // of the result picks the branch below.
                var result = await vodService.Seasons.GetSeasonBonusVideoUriAsync(viewModel.SelectedSeason.Id, bonusVideo.Id, viewModel.Pin);

                // Every outcome ends this start, so another bonus video can be started.
                startingBonusVideoId = null;

                if (result is SucceededVideoUriResult succeededVideoUriResult)
                {
                    RequireActivity().RunOnUiThread(() =>
                    {
                        // If the fragment is not resumed, the cell is not rebound and playback is
                        // not started, even though startingBonusVideoId has already been cleared.
                        if (!IsResumed)
                        {
                            return;
                        }
                        var adapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
                        // With 3 bonus videos and an active trailer, offset is 4, and the second
                        // video (list index 1) gets cellPosition 2.
                        var offset = viewModel.SelectedSeason.BonusVideos.Count();
                        var hasTrailer = viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value;
                        if (hasTrailer)
                        {
                            offset += 1;
                        }
                        // The range uses the video's index in the season's bonus list, shifted by
                        // the trailer slot when present, so only that one entry is rebound.
                        var cellPosition = viewModel.SelectedSeason.BonusVideos.ToList().IndexOf(bonusVideo) + (hasTrailer ? 1 : 0);
                        adapter.NotifyChanged(offset, new Range(cellPosition, cellPosition));
                        // Before launching, the episode and trailer flags are reset and this bonus
                        // video's id is recorded, so the view model names the bonus video as the
                        // started playback.
                        if (initialPlaybackPosition.HasValue)
                        {
                            viewModel.HasStartedEpisodePlayback = false;
                            viewModel.HasStartedTrailerPlayback = false;
                            viewModel.StartedBonusVideoPlaybackId = bonusVideo.Id;
                            videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode, succeededVideoUriResult, initialPlaybackPosition.Value);
                        }
                        else
                        {
                            viewModel.HasStartedEpisodePlayback = false;
                            viewModel.HasStartedTrailerPlayback = false;
                            viewModel.StartedBonusVideoPlaybackId = bonusVideo.Id;
                            videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Episode, succeededVideoUriResult);
                        }
                    });
                }
                else if (result is FailedVideoUriResult { Reason: FailedVideoUriResultReason.PinInvalid })
                {
                    RequireActivity().RunOnUiThread(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }
                        var adapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
                        var offset = viewModel.SelectedSeason.BonusVideos.Count();
                        var hasTrailer = viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value;
                        if (hasTrailer)
                        {
                            offset += 1;
                        }
                        var cellPosition = viewModel.SelectedSeason.BonusVideos.ToList().IndexOf(bonusVideo) + (hasTrailer ? 1 : 0);
                        adapter.NotifyChanged(offset, new Range(cellPosition, cellPosition));
                        // The button color is set after Show, because an AlertDialog's buttons
                        // exist only once it is shown. The empty click handler keeps the default
                        // behaviour of closing the dialog on press.
                        new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Dialog:PinInvalid:Title"))
                            .SetMessage(localizationService.Get("Views:Dialog:PinInvalid:Message"))
                            .SetPositiveButton(localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (s, e) => { })
                            .Show().GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    });
                }
                else
                {
                    // Any other result, including failure reasons other than PinInvalid, shows the
                    // generic playback-failed dialog.
                    RequireActivity().RunOnUiThread(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }
                        var adapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
                        var offset = viewModel.SelectedSeason.BonusVideos.Count();
                        var hasTrailer = viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value;
                        if (hasTrailer)
                        {
                            offset += 1;
                        }
                        var cellPosition = viewModel.SelectedSeason.BonusVideos.ToList().IndexOf(bonusVideo) + (hasTrailer ? 1 : 0);
                        adapter.NotifyChanged(offset, new Range(cellPosition, cellPosition));
                        new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Dialog:PlaybackFailed:Title"))
                            .SetMessage(localizationService.Get("Views:Dialog:PlaybackFailed:Message"))
                            .SetPositiveButton(localizationService.Get("Views:Dialog:PlaybackFailed:OkButton"), (s, e) => { })
                            .Show().GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    });
                }
            }
            catch (ServiceException e)
            {
                // A service error also clears the pending id before the cell is rebound, then
                // ShowAlert reports the exception. Exceptions of other types are not caught here.
                startingBonusVideoId = null;

                RequireActivity().RunOnUiThread(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }
                    var adapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
                    var offset = viewModel.SelectedSeason.BonusVideos.Count();
                    var hasTrailer = viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value;
                    if (hasTrailer)
                    {
                        offset += 1;
                    }
                    var cellPosition = viewModel.SelectedSeason.BonusVideos.ToList().IndexOf(bonusVideo) + (hasTrailer ? 1 : 0);
                    adapter.NotifyChanged(offset, new Range(cellPosition, cellPosition));
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);
                });
            }
        }
    }
}
