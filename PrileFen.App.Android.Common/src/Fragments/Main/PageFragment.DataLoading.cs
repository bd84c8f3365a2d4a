/*
 * Loads this fragment's page into its view model and keeps the watchlist and continue-watching
 * rows in step with the service. LoadPageAsync fetches the tenant once, detaches RangeLoaded
 * handlers from the current parts, fetches the page, and then swaps in the new parts on the view's
 * thread. The watchlist and continue-watching methods call the service for the item's kind, then
 * post back to the view, where items flagged as changing state are settled and that row's inner
 * adapter is told to redraw. Service failures post an alert whose retry runs the same method again
 * with the same arguments.
 */
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services;
using SkiaSharp;
using Videos = PrileFen.App.Common.Services.Vod.Videos;
using Seasons = PrileFen.App.Common.Services.Vod.Seasons;
using Series = PrileFen.App.Common.Services.Vod.Series;
using Collections = PrileFen.App.Common.Services.Vod.Collections;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    public partial class PageFragment : Fragment
    {
        private async Task LoadPageAsync()
        {
            #pragma warning disable CA1416
            try
            {
                // The tenant is fetched only while none is cached; its HighlightColor colours
                // every alert raised below.
                if (viewModel.Tenant is null)
                {
                    viewModel.Tenant = await vodService.GetTenantAsync();
                }

                // Handlers are taken off each kind of part before the parts are replaced, so
                // events from the old lists no longer reach this fragment. ReplaceParts attaches
                // only PagePartsRangeLoaded to the new list.
                foreach (ContentPagePart pagePart in viewModel.PageParts.OfType<ContentPagePart>())
                {
                    pagePart.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                }

                foreach (WatchlistPagePart pagePart in viewModel.PageParts.OfType<WatchlistPagePart>())
                {
                    pagePart.ContentItems.RangeLoaded -= WatchlistContentItemsRangeLoaded;
                }

                foreach (ContinueWatchingPagePart pagePart in viewModel.PageParts.OfType<ContinueWatchingPagePart>())
                {
                    pagePart.ContentItems.RangeLoaded -= ContinueWatchingContentItemsRangeLoaded;
                }

                foreach (GenresPagePart pagePart in viewModel.PageParts.OfType<GenresPagePart>())
                {
                    pagePart.Genres.RangeLoaded -= GenresRangeLoaded;
                }

                viewModel.PageParts.RangeLoaded -= PagePartsRangeLoaded;

                // A ServiceException of kind NotFound from this call or from the tenant fetch
                // lands in the first catch; any other kind lands in the second.
                var page = await vodService.Pages.GetPageAsync(viewModel.IdOrUriId);
                // Every assignment happens together, so Page, PageParts and its handler always
                // match. Saved inner layout manager states are cleared so states saved for the
                // previous parts are not applied to the new ones.
                void ReplaceParts()
                {
                    viewModel.Page = page;
                    viewModel.PageParts = page.Parts;
                    viewModel.PageParts.RangeLoaded += PagePartsRangeLoaded;
                    viewModel.SavedInnerLayoutManagerStates.Clear();
                    viewModel.LastInitializedDateTime = DateTime.UtcNow;
                }
                // The parts are replaced on the view's thread, where the list binds them, and the
                // UI refreshed there; if the view is already gone, the view model still keeps the
                // loaded data.
                var view = View;
                if (view is null)
                {
                    ReplaceParts();
                }
                else
                {
                    view.Post(() =>
                    {
                        ReplaceParts();
                        ShowPageParts();
                    });
                }
            }
            catch (ServiceException ex) when (ex.Kind == ServiceExceptionKind.NotFound)
            {
                // A missing page shows as an empty list rather than an alert. Page and
                // LastInitializedDateTime keep their old values here.
                viewModel.PageParts = new LazyList<PagePart>();
                viewModel.SavedInnerLayoutManagerStates.Clear();
                View?.Post(() =>
                {
                    ShowPageParts();
                });
            }
            #pragma warning restore CA1416
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    // An error that arrives while the fragment is not resumed is dropped, and no
                    // retry is offered.
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Retrying calls LoadPageAsync from the start, so the handlers are detached
                    // again before the next fetch.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, retryAction: async () =>
                    {
                        await LoadPageAsync();
                    });
                });
            }
        }

        /// <summary>
        /// Runs after a watchlist add or removal succeeded. The item that was marked as changing
        /// now has the other watchlist state and is idle again, and its row is drawn again.
        /// </summary>
        private void OnOutdatedWatchlistIemRemoved(PagePart pagePart)
        {
            // Items with IsChangingState set are the ones an add or removal was started on; the
            // null check skips unloaded slots. For example, an item with IsOnWatchlist true whose
            // removal succeeded ends with IsOnWatchlist false and IsChangingState false. The same
            // method runs after both adds and removals.
            foreach (IContentItem contentItem in GetContentItems(pagePart).Where(c => c?.IsChangingState == true))
            {
                contentItem.IsOnWatchlist = !contentItem.IsOnWatchlist;
                contentItem.IsChangingState = false;
            }

            NotifyPagePartChanged(pagePart);
        }

        /// <summary>
        /// Runs after a removal from continue watching succeeded. The row reloads on the change,
        /// which drops the item; until then the item is idle again.
        /// </summary>
        private void OnOutdatedContinueWatchingItemRemoved(PagePart pagePart)
        {
            // IsOnWatchlist is left as it is here; only the changing flag is cleared.
            foreach (IContentItem contentItem in GetContentItems(pagePart).Where(c => c?.IsChangingState == true))
            {
                contentItem.IsChangingState = false;
            }

            NotifyPagePartChanged(pagePart);
        }

        /// <summary>
        /// Parts without content items, such as genre parts, get a new empty list. Loops over it do
        /// nothing, and NotifyChanged then receives 0.
        /// </summary>
        private static LazyList<IContentItem> GetContentItems(PagePart pagePart) => pagePart switch
        {
            ContentPagePart contentPagePart => contentPagePart.ContentItems,
            WatchlistPagePart watchlistPagePart => watchlistPagePart.ContentItems,
            ContinueWatchingPagePart continueWatchingPagePart => continueWatchingPagePart.ContentItems,
            _ => new LazyList<IContentItem>(),
        };

        private void NotifyPagePartChanged(PagePart pagePart)
        {
            // Inner adapters are keyed by the part's index in PageParts. If the part is no longer
            // in the list (IndexOf gives -1) or no adapter is bound at that index, nothing is
            // redrawn.
            var position = viewModel.PageParts.IndexOf(pagePart);
            if (innerAdapters.ContainsKey(position))
            {
                innerAdapters[position].NotifyChanged(GetContentItems(pagePart).Count);
            }
        }

        /// <summary>
        /// Only movies and episodes make a service call, and an episode removes its whole series.
        /// An item of any other kind makes no call but still reaches the success path.
        /// </summary>
        private async Task UpdateContinueWatchingStateAsync(IContentItem contentItem, PagePart pagePart)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.ContinueWatching.RemoveMovieFromContinueWatchingAsync(contentItem.Id);
                }

                if (contentItem is Videos.Episode episode)
                {
                    await vodService.ContinueWatching.RemoveSeriesFromContinueWatchingAsync(episode.Season.Series.Id);
                }

                // Item state and adapters are only touched on the view's thread. If the view is
                // gone, this is skipped and the item stays flagged as changing.
                View?.Post(() =>
                {
                    OnOutdatedContinueWatchingItemRemoved(pagePart);
                });
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, retryAction: async () =>
                    {
                        await UpdateContinueWatchingStateAsync(contentItem, pagePart);
                    });
                });
            }
        }

        /// <summary>
        /// Each type test runs on its own, so one item triggers at most the call for its kind.
        /// Episodes and seasons add their series rather than themselves.
        /// </summary>
        private async Task UpdateWatchlistAsync(IContentItem contentItem, PagePart pagePart)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Videos.Episode episode)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(episode.Season.Series.Id);
                }

                if (contentItem is Seasons.Season season)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(season.Series.Id);
                }

                if (contentItem is Series.Series series)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(series.Id);
                }

                if (contentItem is Collections.Collection collection)
                {
                    await vodService.Watchlist.AddCollectionToWatchlistAsync(collection.Id);
                }

                // Shared with RemoveFromWatchlistAsync; the handler flips IsOnWatchlist, so it
                // serves both directions.
                View?.Post(() =>
                {
                    OnOutdatedWatchlistIemRemoved(pagePart);
                });
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    // Any service failure, including ones unrelated to connectivity, leads to the
                    // alert for its kind with a retry.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, retryAction: async () =>
                    {
                        await UpdateWatchlistAsync(contentItem, pagePart);
                    });
                });
            }
        }

        /// <summary>
        /// Mirrors UpdateWatchlistAsync with the removal calls: episodes and seasons remove their
        /// series, and an unmatched kind still reaches the success path.
        /// </summary>
        private async Task RemoveFromWatchlistAsync(IContentItem contentItem, PagePart pagePart)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Videos.Episode episode)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(episode.Season.Series.Id);
                }

                if (contentItem is Seasons.Season season)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(season.Series.Id);
                }

                if (contentItem is Series.Series series)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series.Id);
                }

                if (contentItem is Collections.Collection collection)
                {
                    await vodService.Watchlist.RemoveCollectionFromWatchlistAsync(collection.Id);
                }

                // The flag flip in OnOutdatedWatchlistIemRemoved turns an item that was on the
                // watchlist into one that is not.
                View?.Post(() =>
                {
                    OnOutdatedWatchlistIemRemoved(pagePart);
                });
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    // The retry repeats the removal for the same item and part. Unlike the page
                    // alert, this one is shown without checking IsResumed.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, retryAction: async () =>
                    {
                        await RemoveFromWatchlistAsync(contentItem, pagePart);
                    });
                });
            }
        }
    }
}
