using Android.Content;
using Android.Views;
using AndroidX.Activity.Result;
using AndroidX.Fragment.App;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Dialog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Exception = System.Exception;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details;

public partial class MovieFragment : Fragment, IFragmentResultListener, IActivityResultCallback
{
#region Data Management
    
    /// <summary>
    /// Loads the tenant before the movie because the error alerts need the tenant's highlight
    /// colour; if the tenant call fails, the alert dereferences a Tenant that is still unset.
    /// </summary>
    private async Task ReadDataAsync()
    {
        try
        {
            viewModel.Tenant = await vodService.GetTenantAsync();
            viewModel.Movie = await vodService.Videos.GetMovieAsync(viewModel.IdOrUriId);
            // Matches a local download by movie id; null means no download exists for this title.
            viewModel.Download = downloadsService.Downloads.FirstOrDefault(download => download.Id == viewModel.Movie!.Id);
            // A null watchlist flag from the service counts as not on the watchlist.
            viewModel.IsOnWatchlist = viewModel.Movie!.IsOnWatchlist == true;
            viewModel.HasRentalStarted = viewModel.Movie!.HasRentalStarted;
            
            // Saved scroll states belong to the previous data and would restore wrong offsets for
            // the new rows.
            viewModel.SavedInnerLayoutManagerStates.Clear();

            // Set only after every field above is assigned, so anything checking the flag sees a
            // full movie.
            viewModel.IsInitialized = true;
            
            View?.Post(() =>
            {
                // Posted work can run after the fragment has left the foreground; touching views
                // or showing dialogs then is skipped, so the loaded state is applied only if the
                // fragment is still resumed.
                if (!IsResumed)
                {
                    return;
                }

                ReadData();
            });
        }
        catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.NotFound)
        {
            // A missing title still clears stale scroll states, but no alert is raised for it.
            viewModel.SavedInnerLayoutManagerStates.Clear();
            
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }
            });
        }
        catch (ServiceException exception)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // Uses the tenant loaded earlier; when the tenant call itself failed, Tenant is
                // still unset here.
                navigationService.ShowAlert(this, viewModel.Tenant!.HighlightColor, exception);  
            });
        }
    }

    /// <summary>
    /// Episodes and seasons add their parent series, since the watchlist holds movies, series and
    /// collections only. Any other content type makes no call and is still reported as added.
    /// </summary>
    private async Task AddToWatchlistAsync(IContentItem contentItem)
    {
        try
        {
            if (contentItem is Movie)
            {
                await vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
            }
            
            if (contentItem is Episode episode)
            {
                await vodService.Watchlist.AddSeriesToWatchlistAsync(episode.Season!.Series!.Id);
            }
            
            if (contentItem is Season season)
            {
                await vodService.Watchlist.AddSeriesToWatchlistAsync(season.Series!.Id);
            }
            
            if (contentItem is global::PrileFen.App.Common.Services.Vod.Series.Series series)
            {
                await vodService.Watchlist.AddSeriesToWatchlistAsync(series.Id);
            }
            
            if (contentItem is Collection collection)
            {
                await vodService.Watchlist.AddCollectionToWatchlistAsync(collection.Id);
            }

            View?.Post(() => AddToWatchlist());
        }
        catch
        {
            // Every failure, not just service errors, is reported as one generic watchlist
            // failure.
            View?.Post(() => FailedUpdatingWatchlist());
        }
    }

    /// <summary>
    /// Mirrors AddToWatchlistAsync; episodes and seasons remove their whole parent series.
    /// </summary>
    private async Task RemoveFromWatchlistAsync(IContentItem contentItem)
    {
        try
        {
            if (contentItem is Movie)
            {
                await vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);
            }
            
            if (contentItem is Episode episode)
            {
                await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(episode.Season!.Series!.Id);
            }
            
            if (contentItem is Season season)
            {
                await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(season.Series!.Id);
            }
            
            if (contentItem is global::PrileFen.App.Common.Services.Vod.Series.Series series)
            {
                await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series.Id);
            }
            
            if (contentItem is Collection collection)
            {
                await vodService.Watchlist.RemoveCollectionFromWatchlistAsync(collection.Id);
            }
            
            View?.Post(() => RemoveFromWatchlist());
        }
        catch
        {
            View?.Post(() => FailedUpdatingWatchlist());
        }
    }

    private async Task PlayBonusVideoAsync(View? view, BonusVideo bonusVideo, long? initialPlaybackPosition)
    {
        // Blocks repeat taps while the URI request runs; the handlers below redraw the cell once
        // the request settles.
        view!.Enabled = false;
        
        try
        {
            var videoUriResult = await vodService.BonusVideos.GetBonusVideoVideoUriAsync(bonusVideo.Id); 
            
            if (videoUriResult is not SucceededVideoUriResult succeededVideoUriResult)
            {
                // Any result other than SucceededVideoUriResult is shown as the PIN-invalid
                // dialog, so every refusal kind gets that same message.
                Activity!.RunOnUiThread(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }
                    
                    // Redraws only the tapped bonus-video cell so it leaves its busy state; the
                    // count adds one slot when an active trailer shares the row, e.g. 3 bonus
                    // videos plus a trailer gives 4.
                    innerAdapters[ToList(items).IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.Movie!.BonusVideos!.Count() + (viewModel.Movie!.HasTrailer!.Value && viewModel.Movie!.IsTrailerActive!.Value ? 1 : 0), new Range(ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo), ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo)));
                    
                    new MaterialAlertDialogBuilder(Activity!)
                        .SetTitle(localizationService.Get("Views:Dialog:PinInvalid:Title"))
                        .SetMessage(localizationService.Get("Views:Dialog:PinInvalid:Message"))
                        .SetPositiveButton(localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (s, e) => {})
                        .Show()
                        .GetButton((int)DialogButtonType.Positive)!
                        .SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                });
                
                return;
            }
            
            Activity!.RunOnUiThread(() =>
            {
                if (!IsResumed)
                {
                    return;
                }
                
                innerAdapters[ToList(items).IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.Movie!.BonusVideos!.Count() + (viewModel.Movie!.HasTrailer!.Value && viewModel.Movie!.IsTrailerActive!.Value ? 1 : 0), new Range(ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo), ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo)));
                
                // A given position resumes playback there; otherwise the player picks its own
                // start. Both paths record the bonus video as the active playback so the activity
                // result is credited to it, not to the movie or trailer.
                if (initialPlaybackPosition.HasValue)
                {
                    viewModel.HasStartedMoviePlayback = false;
                    viewModel.HasStartedTrailerPlayback = false;
                    viewModel.StartedBonusVideoPlaybackId = bonusVideo.Id;
                    
                    videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie!, succeededVideoUriResult, initialPlaybackPosition.Value);
                    return;
                }
                
                viewModel.HasStartedMoviePlayback = false;
                viewModel.HasStartedTrailerPlayback = false;
                viewModel.StartedBonusVideoPlaybackId = bonusVideo.Id;
                    
                videoPlaybackService.StartPlayback(this, activityResultLauncher, viewModel.Movie!, succeededVideoUriResult);
            });
        }
        catch (ServiceException exception)
        {
            Activity!.RunOnUiThread(() =>
            {
                if (!IsResumed)
                {
                    return;
                }
                
                innerAdapters[ToList(items).IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.Movie!.BonusVideos!.Count() + (viewModel.Movie!.HasTrailer!.Value && viewModel.Movie!.IsTrailerActive!.Value ? 1 : 0), new Range(ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo), ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo)));
                
                navigationService.ShowAlert(this, viewModel.Tenant!.HighlightColor, exception);
            });
        }
        catch (Exception exception)
        {
            // Errors outside the service layer get a generic playback-failed dialog instead of the
            // service alert.
            Activity!.RunOnUiThread(() =>
            {
                if (!IsResumed)
                {
                    return;
                }
                
                innerAdapters[ToList(items).IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.Movie!.BonusVideos!.Count() + (viewModel.Movie!.HasTrailer!.Value && viewModel.Movie!.IsTrailerActive!.Value ? 1 : 0), new Range(ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo), ToList(viewModel.Movie!.BonusVideos!).IndexOf(bonusVideo)));
                
                new MaterialAlertDialogBuilder(Activity!)
                    .SetTitle(localizationService.Get("Views:Dialog:PlaybackFailed:Title"))
                    .SetMessage(localizationService.Get("Views:Dialog:PlaybackFailed:Message"))
                    .SetPositiveButton(localizationService.Get("Views:Dialog:PlaybackFailed:OkButton"), (s, e) => {})
                    .Show()
                    .GetButton((int)DialogButtonType.Positive)!
                    .SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
            });
        }
    }

#endregion
}
