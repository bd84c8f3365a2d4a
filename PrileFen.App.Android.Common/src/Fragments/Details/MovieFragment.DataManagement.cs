/*
 * Loads the movie detail data into the shared view model and applies watchlist changes for
 * suggested items. ReadDataAsync fills the view model from the VOD and downloads services, and
 * marks it initialized only when every step succeeds. Service errors are reported through
 * callbacks posted to the view. The watchlist methods call the service method that matches the
 * item's kind. They then post a view update that records the new state, clears the busy flag and,
 * if the fragment is resumed, redraws just that suggestion's cell in its inner adapter.
 */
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
    /// colour; if the tenant call fails, the alert is shown without it.
    /// </summary>
    private async Task ReadDataAsync()
    {
        try
        {
            viewModel.Tenant = await vodService.GetTenantAsync();
            // IdOrUriId is passed as is; if this call fails, Tenant is already set but Movie,
            // Download and the flags below keep their previous values.
            viewModel.Movie = await vodService.Videos.GetMovieAsync(viewModel.IdOrUriId);
            // FirstOrDefault gives null when no download carries this movie's id, so Download is
            // null for a movie that is not downloaded.
            viewModel.Download = downloadsService.Downloads.FirstOrDefault(download => download.ContentItemId == viewModel.Movie!.Id);
            // The movie's IsOnWatchlist is nullable; comparing it with true turns an unknown
            // (null) value into false.
            viewModel.IsOnWatchlist = viewModel.Movie!.IsOnWatchlist == true;
            viewModel.HasRentalStarted = viewModel.Movie!.HasRentalStarted;
            
            viewModel.SavedInnerLayoutManagerStates.Clear();

            // Set last, so an exception in any step above leaves IsInitialized unchanged;
            // exceptions other than ServiceException are not caught and fault the returned task.
            viewModel.IsInitialized = true;
        }
        catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.NotFound)
        {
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
            // Posting runs the alert through the view's message queue after the await; with no
            // view nothing is posted, and a fragment that is not resumed shows no alert.
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // Uses the tenant loaded earlier; when the tenant call itself failed, Tenant is
                // still unset here and the buttons keep their default colour.
                navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, exception);  
            });
        }
    }

    private async Task AddToWatchlistAsync(IContentItem contentItem)
    {
        try
        {
            if (contentItem is Movie)
            {
                await vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
            }
            
            // An episode or season is not added on its own: the series it belongs to is added, so
            // Season and Series must be set or the call throws and the failure path runs.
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

            // Reached for any item kind, even one matching none of the checks above; an exception
            // from any call goes to the failure callback instead.
            View?.Post(() => AddToWatchlist(contentItem));
        }
        catch
        {
            View?.Post(() => FailedUpdatingWatchlist(contentItem));
        }
    }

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
                // Mirrors the add path: removing an episode removes its whole series from the
                // watchlist.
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
            
            View?.Post(() => RemoveFromWatchlist(contentItem));
        }
        catch
        {
            View?.Post(() => FailedUpdatingWatchlist(contentItem));
        }
    }

    /// <summary>
    /// A finished watchlist change of a suggestion: its new state is kept and only its cell is
    /// redrawn. The state is set before the resume check, so a paused screen shows it when it is
    /// bound again.
    /// </summary>
    private void AddToWatchlist(IContentItem contentItem) => EndWatchlistChange(contentItem, true);

    /// <summary>
    /// Same path with false, so a removed suggestion's cell is redrawn as off the watchlist.
    /// </summary>
    private void RemoveFromWatchlist(IContentItem contentItem) => EndWatchlistChange(contentItem, false);

    /// <summary>
    /// A failed change keeps the previous state and only ends the busy state.
    /// </summary>
    private void FailedUpdatingWatchlist(IContentItem contentItem) => EndWatchlistChange(contentItem, contentItem.IsOnWatchlist);

    private void EndWatchlistChange(IContentItem contentItem, bool? isOnWatchlist)
    {
        contentItem.IsOnWatchlist = isOnWatchlist;
        contentItem.IsChangingState = false;

        if (!IsResumed)
        {
            return;
        }

        // The position of Item.Suggestions in items is used as the key of its inner adapter; when
        // no adapter is stored under that key, the state is kept but nothing is redrawn.
        var position = items.ToList().IndexOf(Item.Suggestions);
        var suggestions = viewModel.Movie!.Suggestions;
        if (innerAdapters.ContainsKey(position))
        {
            // The range starts and ends at the item's index, so one cell is refreshed: the third
            // suggestion gives Range(2, 2).
            innerAdapters[position].NotifyChanged(suggestions.Count, new Range(suggestions.IndexOf(contentItem), suggestions.IndexOf(contentItem)));
        }
    }

#endregion
}
