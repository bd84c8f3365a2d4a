/*
 * Fetches the data behind an episode's detail screen from the video-on-demand service, stores it
 * on the shared view model, and hands the UI work back through the fragment's view. Each loader
 * awaits its service calls and writes the results to viewModel fields. It then posts the matching
 * show or update method with View?.Post, which does nothing while the fragment has no view.
 * LoadEpisodeDetailsAsync fills Episode and SelectedSeason, which the season loaders read without
 * null checks, so it must finish first. Watchlist changes report back through
 * OnWatchlistElementStateChanged or OnWatchlistElementChangingFailed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.ViewModels.Details;
using Google.Android.Material.Snackbar;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener, AndroidX.Activity.Result.IActivityResultCallback
    {
        /// <summary>
        /// Loads the tenant once, then the episode by the most specific id present: episode first,
        /// then season, then series. A service error shows the service-unavailable panel.
        /// </summary>
        private async Task LoadEpisodeDetailsAsync()
        {
            try
            {
                // The tenant is cached on the view model, so later reloads skip this call.
                if (viewModel.Tenant == null)
                {
                    viewModel.Tenant = await vodService.GetTenantAsync();
                }

                // The id checks are ordered, so the episode id wins whenever it is set, even if a
                // season or series id is also present.
                if (viewModel.EpisodeIdOrUriId != null)
                {
                    viewModel.Episode = await vodService.Videos.GetEpisodeAsync(viewModel.EpisodeIdOrUriId);
                }
                else if (viewModel.SeasonIdOrUriId != null)
                {
                    viewModel.Episode = await vodService.Videos.GetCurrentEpisodeBySeasonAsync(viewModel.SeasonIdOrUriId);
                }
                else
                {
                    // Reached when both other ids are null; the series id is passed as it is,
                    // without a null check.
                    viewModel.Episode = await vodService.Videos.GetCurrentEpisodeBySeriesAsync(viewModel.SeriesIdOrUriId);
                }

                // Links any local download of this episode by content id; Download becomes null
                // when none matches.
                viewModel.Download = downloadsService.Downloads.FirstOrDefault(x => x.ContentItemId == viewModel.Episode.Id);
                viewModel.SelectedSeason = viewModel.Episode.Season;
                // Clearing the list marks it as not loaded for the newly selected season, which
                // LoadEpisodesOfSelectedSeasonAsync fills in.
                viewModel.EpisodesOfSelectedSeason = null;
                // A null flag from the series counts as not on the watchlist.
                viewModel.IsOnWatchlist = viewModel.Episode.Season.Series.IsOnWatchlist.HasValue && viewModel.Episode.Season.Series.IsOnWatchlist.Value;
                viewModel.HasRentalStarted = viewModel.Episode.HasRentalStarted;
                // Saved states of the inner layout managers belong to the previously shown data,
                // so they are dropped rather than reapplied.
                viewModel.SavedInnerLayoutManagerStates.Clear();
                // Set only after every field above is filled; a ServiceException leaves it
                // unchanged.
                viewModel.IsInitialized = true;
                View?.Post(ShowEpisodeDetails);
            }
            catch (ServiceException)
            {
                View?.Post(ShowServiceUnavailable);
            }
        }

        private async Task LoadEpisodesOfSelectedSeasonAsync()
        {
            // The id is captured before the await so that a season switch made while the request
            // is running can be detected.
            string oldSeasonId = viewModel.SelectedSeason.Id;
            // Service errors are swallowed here, so EpisodesOfSelectedSeason keeps its previous
            // value.
            try
            {
                var season = await vodService.Seasons.GetSeasonAsync(viewModel.SelectedSeason.Id);
                // Example: season A is requested, the user picks B, then A's response arrives; the
                // ids differ, so A's result is dropped instead of overwriting B.
                if (viewModel.SelectedSeason.Id != oldSeasonId)
                {
                    return;
                }

                // Replaces the selected season with the fully loaded object whose Episodes list is
                // read below.
                viewModel.SelectedSeason = season;

                // A season that returns no episodes still shows a one-item list holding the
                // current episode, so the row is never empty.
                if (!season.Episodes.Any())
                {
                    viewModel.EpisodesOfSelectedSeason = new List<Episode> { viewModel.Episode };
                }
                else
                {
                    viewModel.EpisodesOfSelectedSeason = season.Episodes;
                }

                View?.Post(ShowEpisodesOfSelectedSeason);
            }
            catch (ServiceException)
            {
            }
        }

        /// <summary>
        /// Needs viewModel.Episode with its Season and Series set; on a ServiceException, Seasons
        /// keeps its old value and the row is not updated.
        /// </summary>
        private async Task LoadSeasonsAsync()
        {
            try
            {
                viewModel.Seasons = await vodService.Seasons.GetSeasonsBySeriesAsync(viewModel.Episode.Season.Series.Id);
                View?.Post(UpdateEpisodesRow);
            }
            catch (ServiceException)
            {
            }
        }

        /// <summary>
        /// Episodes and seasons are not added on their own: the series they belong to is added
        /// instead. Any failure, not only service errors, only ends the item's busy state.
        /// </summary>
        private async Task AddToWatchlist(IContentItem contentItem)
        {
            try
            {
                // Each type check is a separate if with no else, and an item of none of these
                // types makes no call but is still reported as changed.
                if (contentItem is Movie)
                {
                    await vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Episode episode)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(episode.Season.Series.Id);
                }

                if (contentItem is Season season)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(season.Series.Id);
                }

                if (contentItem is Series series)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(series.Id);
                }

                if (contentItem is Collection collection)
                {
                    await vodService.Watchlist.AddCollectionToWatchlistAsync(collection.Id);
                }

                // After a successful add, the item shows its new state.
                View?.Post(() => OnWatchlistElementStateChanged(contentItem, true));
            }
            catch
            {
                // This bare catch also handles non-service exceptions, such as an episode or
                // season without a series, so the item always leaves its busy state.
                View?.Post(() => OnWatchlistElementChangingFailed(contentItem));
            }
        }

        /// <summary>
        /// Mirrors AddToWatchlist: episodes and seasons remove their whole series, and any failure
        /// only ends the item's busy state.
        /// </summary>
        private async Task RemoveFromWatchlist(IContentItem contentItem)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Episode episode)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(episode.Season.Series.Id);
                }

                if (contentItem is Season season)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(season.Series.Id);
                }

                if (contentItem is Series series)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series.Id);
                }

                if (contentItem is Collection collection)
                {
                    await vodService.Watchlist.RemoveCollectionFromWatchlistAsync(collection.Id);
                }

                // After a successful removal, the item shows its new state.
                View?.Post(() => OnWatchlistElementStateChanged(contentItem, false));
            }
            catch
            {
                // As in AddToWatchlist, any exception is reported as a failed change instead of
                // propagating.
                View?.Post(() => OnWatchlistElementChangingFailed(contentItem));
            }
        }
    }
}
