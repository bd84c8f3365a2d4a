/*
 * Turns the tenant's video purchases into a paged LazyList of Video items. The first request
 * fetches 24 entries and the total count. The list reports that count, and for an index it does
 * not yet hold it posts the index to an ActionBlock. The block fetches the 24-entry page that
 * contains the index and fills it in. Each entry becomes a movie or an episode through the Videos
 * service, with watchlist flags set from the tenant's Watchlist feature.
 */
namespace PrileFen.App.Common.Services.Vod.VideoPurchases
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.VideoPurchases;
    using PrileFen.App.Common.Services.Vod.Videos;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;

    public class VideoPurchasesService
    {
        /// <summary>
        /// Gives access to the tenant, authentication, storage, configuration, the HTTP client and
        /// the Videos converter; every request here goes through it.
        /// </summary>
        private readonly VodService vodService;

        internal VideoPurchasesService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Converts by the runtime type of the purchased video; only Movie and Episode are matched.
        /// </summary>
        internal Video GetVideoPurchase(PrileFen.App.Common.Services.Vod.Models.Tenant.VideoPurchases.VideoPurchase videoPurchase, bool canChangeWatchlistState)
        {
            switch (videoPurchase.Video)
            {
                case PrileFen.App.Common.Services.Vod.Models.Tenant.Videos.Movie movie:
                    {
                        var result = this.vodService.Videos.GetMovie(movie);
                        // With the watchlist feature on, each purchase starts as not on the
                        // watchlist and not changing state; with it off, only
                        // CanChangeWatchlistState is set and the other two flags keep whatever
                        // GetMovie gave them.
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

            // Any other video type, and also a null Video, falls through the switch and ends here.
            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }



        /// <summary>
        /// Only the first page is awaited here; later pages load in the background after the list
        /// is returned, so their failures never reach this method's caller.
        /// </summary>
        public async Task<LazyList<Video>> GetVideoPurchasesAsync(VideoPurchaseSortOrder sortOrder)
        {
            // These two awaits sit outside the try, so their exceptions reach the caller without
            // being wrapped in a ServiceException.
            var tenant = await this.vodService.GetTenantAsync();
            var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();

            // Page size for both the first request and every background load; the skip arithmetic
            // below relies on using the same value.
            var take = 24;

            try
            {
                // totalCount=true asks the server for the overall number of purchases, which sizes
                // the list below.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/video-purchases?totalCount=true&take={take}&sortOrder={sortOrder}");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                var response = await this.vodService.HttpClient.SendAsync(requestMessage);

                // A failed status throws here, and the catch at the end then wraps it in another
                // ServiceException.
                if (!response.IsSuccessStatusCode)
                {
                    throw new ServiceException(response.StatusCode);
                }

                var results = JsonConvert.DeserializeObject<VideoPurchaseResults>(await response.Content.ReadAsStringAsync());

                // The loader callback captures the variable, not its value, so it uses the block
                // assigned just below whenever the list asks for an index.
                ActionBlock<int> loadItems = null;
                // TotalCount.Value throws if the response carries no count; inside the try, that
                // becomes a ServiceException.
                var videoPurchases = new LazyList<Video>(
                    results.TotalCount.Value,
                    (index) => loadItems.Post(index),
                    results.Results.Select(v => this.GetVideoPurchase(v, tenant.Features.Contains(Feature.Watchlist))));

                // An ActionBlock by default handles one message at a time, so posted indices are
                // processed in order and no two page loads of this list overlap.
                loadItems = new ActionBlock<int>(async (index) =>
                {
                    // Indices outside 0 to Count-1 are ignored.
                    if (index >= 0 && index < videoPurchases.Count)
                    {
                        // Only a missing slot triggers a fetch, so later requests for indices on a
                        // page already filled do nothing.
                        if (videoPurchases[index] == null)
                        {
                            try
                            {
                                // A token is fetched again for each page rather than reusing the
                                // one from the first request.
                                var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();
                                // Rounds the index down to the start of its page, e.g. index 50
                                // gives 50/24 = 2.08, floor 2, skip 48, so entries 48 to 71 are
                                // loaded.
                                var skip = take * (int)Math.Floor(1d * index / take);
                                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/video-purchases?skip={skip}&take={take}&sortOrder={sortOrder}");
                                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                                var response = await this.vodService.HttpClient.SendAsync(requestMessage);
                                // A failed status throws here and is swallowed by the catch below,
                                // so the slots stay null and a later request for them tries again.
                                response.EnsureSuccessStatusCode();

                                var results = JsonConvert.DeserializeObject<VideoPurchaseResults>(await response.Content.ReadAsStringAsync());
                                // Writes the page's converted entries into the list starting at
                                // the page's first index.
                                videoPurchases.SetRange(skip, results.Results.Select(v => this.GetVideoPurchase(v, tenant.Features.Contains(Feature.Watchlist))));
                            }
                            catch
                            {
                                // Do nothing ...
                            }
                        }
                    }
                });
                // The list goes back with only the first page filled; other entries fill in as
                // indices are requested.
                return videoPurchases;
            }
            catch (Exception e)
            {
                // Any failure in the first request, parsing or conversion reaches the caller as a
                // ServiceException wrapping the original exception.
                throw new ServiceException(e);
            }
        }
    }
}
