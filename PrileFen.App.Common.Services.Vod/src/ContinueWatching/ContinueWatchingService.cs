/*
 * Turns continue-watching entries into content items and removes movies or series from the
 * tenant's continue-watching list over HTTP. Each operation gets the tenant, access token,
 * configuration, stored token type and HttpClient from the shared VodService. The internal Changed
 * event is raised after a successful removal and whenever UpdateContinueWatching is called.
 * EventsService calls UpdateContinueWatching after sending a playback progress event, so
 * subscribers can reload the list.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching;

namespace PrileFen.App.Common.Services.Vod.ContinueWatching
{
    public class ContinueWatchingService
    {
        readonly VodService vodService;

        internal ContinueWatchingService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Chooses the lookup by the runtime subclass of the entry, so a movie entry goes to
        /// GetMovie and a series entry goes to its episode through GetEpisode. Any other subclass
        /// throws a Validation ServiceException.
        /// </summary>
        internal IContentItem GetContinueWatchingItem(ContinueWatchingItem continueWatchingItem, bool canChangeWatchlistState)
        {
            IContentItem contentItem = continueWatchingItem switch
            {
                MovieContinueWatchingItem movieContinueWatchingItem => vodService.Videos.GetMovie(movieContinueWatchingItem.Movie),
                SeriesContinueWatchingItem seriesContinueWatchingItem => vodService.Videos.GetEpisode(seriesContinueWatchingItem.Episode),
                _ => throw new ServiceException(ServiceExceptionKind.Validation, "Type not known."),
            };

            // When changes are allowed, the item starts as not on the watchlist and not changing
            // state. Otherwise only the permission flag is set, and the other two keep whatever
            // GetMovie or GetEpisode left in them.
            if (canChangeWatchlistState)
            {
                contentItem.CanChangeWatchlistState = true;
                contentItem.IsOnWatchlist = false;
                contentItem.IsChangingState = false;
            }
            else
            {
                contentItem.CanChangeWatchlistState = false;
            }

            return contentItem;
        }

        internal event EventHandler Changed;

        public void UpdateContinueWatching()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public async Task RemoveMovieFromContinueWatchingAsync(string movieId)
        {
            // get tenant
            var tenant = await vodService.GetTenantAsync();

            // get access token
            var accessToken = await vodService.Authentication.GetAccessTokenAsync();

            // The tenant and token lookups run before the try, so their exceptions reach the
            // caller unwrapped. Any failure inside the try, including the status exception thrown
            // below, is rethrown wrapped in a new ServiceException.
            try
            {
                // remove movie from continue watching list
                var requestMessage = new HttpRequestMessage(HttpMethod.Delete, $"{vodService.Configuration.TenantApiUri}/{tenant.Id}/continue-watching/movies/{movieId}");
                // The authorization scheme is the token type kept under the "TokenType" key in
                // storage, and the credentials are the current access token.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                // Only 200 OK counts as success; any other status, including other 2xx codes such
                // as 204, throws.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                    Changed?.Invoke(this, EventArgs.Empty);
                else
                    throw new ServiceException(responseMessage.StatusCode);
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Works the same way as the movie removal, but targets the series path of the
        /// continue-watching list.
        /// </summary>
        public async Task RemoveSeriesFromContinueWatchingAsync(string seriesId)
        {
            // get tenant
            var tenant = await vodService.GetTenantAsync();

            // get access token
            var accessToken = await vodService.Authentication.GetAccessTokenAsync();

            try
            {
                // remove series from continue watching list
                var requestMessage = new HttpRequestMessage(HttpMethod.Delete, $"{vodService.Configuration.TenantApiUri}/{tenant.Id}/continue-watching/series/{seriesId}");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                    Changed?.Invoke(this, EventArgs.Empty);
                else
                    throw new ServiceException(responseMessage.StatusCode);
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }
    }
}
