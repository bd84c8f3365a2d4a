/*
 * Builds a lazily paged list of the tenant's video rentals, with a flag that says whether expired
 * rentals are included. The first request loads 24 rentals and their total count. When the list is
 * asked for an unloaded index, the index goes to an ActionBlock. The block downloads the aligned
 * 24-entry page with the same sort order and expiry flag and stores the results. The Videos
 * service converts each rental into a movie or an episode, and the watchlist flags depend on
 * whether the tenant has the Watchlist feature.
 */
namespace PrileFen.App.Common.Services.Vod.VideoRentals
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.VideoRentals;
    using PrileFen.App.Common.Services.Vod.Videos;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;

    public class VideoRentalsService
    {
        /// <summary>
        /// Shared source of tenant data, tokens, stored token type, API base address, language,
        /// HTTP client and video conversion.
        /// </summary>
        private readonly VodService vodService;

        internal VideoRentalsService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Chooses the conversion by the rental's runtime video type; Movie and Episode are the
        /// only handled cases.
        /// </summary>
        internal Video GetVideoRental(PrileFen.App.Common.Services.Vod.Models.Tenant.VideoRentals.VideoRental videoRental, bool canChangeWatchlistState)
        {
            switch (videoRental.Video)
            {
                case PrileFen.App.Common.Services.Vod.Models.Tenant.Videos.Movie movie:
                    {
                        var result = this.vodService.Videos.GetMovie(movie);
                        // When the tenant offers a watchlist, the item can be toggled and starts
                        // off the list and idle; otherwise only CanChangeWatchlistState is set, to
                        // false.
                        if (canChangeWatchlistState)
                        {
                            result.CanChangeWatchlistState = true;
                            result.IsOnWatchlist = false;
                            result.IsChangingState = false;
                        }
                        else
                        {
                            result.CanChangeWatchlistState = false;
                        }
                        return result;
                    }

                case PrileFen.App.Common.Services.Vod.Models.Tenant.Videos.Episode episode:
                    {
                        var result = this.vodService.Videos.GetEpisode(episode);
                        if (canChangeWatchlistState)
                        {
                            result.CanChangeWatchlistState = true;
                            result.IsOnWatchlist = false;
                            result.IsChangingState = false;
                        }
                        else
                        {
                            result.CanChangeWatchlistState = false;
                        }
                        return result;
                    }
            }

            // Reached for a video of any other type or a null Video.
            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }

        /// <summary>
        /// includeExpiredRentals goes into every request, including the background page loads, so
        /// all pages come from the same filtered set.
        /// </summary>
        public async Task<LazyList<Video>> GetVideoRentalsAsync(VideoRentalSortOrder sortOrder, bool includeExpiredRentals)
        {
            // Failures of these two awaits are outside the try and propagate unwrapped.
            var tenant = await this.vodService.GetTenantAsync();
            var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();

            // The same 24 is used for the first page and for every page computed later, which
            // keeps the page boundaries aligned.
            var take = 24;

            try
            {
                // The boolean is written out as the lowercase text true or false.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/video-rentals?totalCount=true&take={take}&sortOrder={sortOrder}&includeExpiredRentals={(includeExpiredRentals ? "true" : "false")}");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                var response = await this.vodService.HttpClient.SendAsync(requestMessage);

                // This ServiceException is caught below and wrapped once more.
                if (!response.IsSuccessStatusCode)
                {
                    throw new ServiceException(response.StatusCode);
                }

                var results = JsonConvert.DeserializeObject<VideoRentalResults>(await response.Content.ReadAsStringAsync());

                // Declared before the list so the list's callback can refer to it; the callback
                // reads the variable only when invoked, after the assignment below.
                ActionBlock<int> loadItems = null;
                // The count from the first response fixes the list's size; a response without a
                // count makes .Value throw, which ends in a ServiceException.
                var videoRentals = new LazyList<Video>(
                    results.TotalCount.Value,
                    (index) => loadItems.Post(index),
                    results.Results.Select(v => this.GetVideoRental(v, tenant.Features.Contains(Feature.Watchlist))));

                // The block runs one message at a time by default, so requests for indices are
                // served one after another.
                loadItems = new ActionBlock<int>(async index =>
                {
                    // Indices outside the list's range are dropped.
                    if (index >= 0 && index < videoRentals.Count)
                    {
                        // A slot that already holds a rental is not fetched again.
                        if (videoRentals[index] == null)
                        {
                            try
                            {
                                var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();
                                // Example: index 23 gives floor(23/24) = 0 and skip 0; index 24
                                // gives floor(1.0) = 1 and skip 24.
                                var skip = take * (int)Math.Floor(1d * index / take);

                                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/video-rentals?skip={skip}&take={take}&sortOrder={sortOrder}&includeExpiredRentals={(includeExpiredRentals ? "true" : "false")}");
                                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                var response = await this.vodService.HttpClient.SendAsync(requestMessage);

                                // Any failure in the page load is discarded by the empty catch,
                                // leaving the slots null so a later access posts the index again.
                                response.EnsureSuccessStatusCode();

                                var results = JsonConvert.DeserializeObject<VideoRentalResults>(await response.Content.ReadAsStringAsync());
                                // Stores the converted page from position skip onward.
                                videoRentals.SetRange(skip, results.Results.Select(v => this.GetVideoRental(v, tenant.Features.Contains(Feature.Watchlist))));
                            }
                            catch
                            {
                                // Do nothing ...
                            }
                        }
                    }
                });

                // Returned with the first page in place; the rest loads on demand.
                return videoRentals;
            }
            catch(Exception e)
            {
                // Every failure inside the try is rethrown as a ServiceException holding the
                // original.
                throw new ServiceException(e);
            }
        }
    }
}
