/*
 * Maps tenant suggestion models into content items and serves the suggestions for a path as a
 * lazily filled list. GetSuggestions returns a six-slot LazyList whose load callback posts the
 * requested index to an ActionBlock. The block fetches the suggestions, resizes the list to the
 * real count and fills it through GetSuggestion. GetSuggestion reuses the collection, movie and
 * series mappers on the shared VodService.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks.Dataflow;
using MSV = PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions;

namespace PrileFen.App.Common.Services.Vod.Collections
{
    public class SuggestionsService
    {
        private readonly VodService vodService;

        internal SuggestionsService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Works like the collection item mapper but accepts only collections, movies and series;
        /// any other kind throws.
        /// </summary>
        internal IContentItem GetSuggestion(MSV::Suggestion suggestion, bool canChangeWatchlistState)
        {
            IContentItem contentItem;

            switch (suggestion)
            {
                case MSV::CollectionSuggestion c:
                    contentItem = vodService.Collections.GetCollection(c.Collection);

                    break;
                case MSV::MovieSuggestion m:
                    contentItem = vodService.Videos.GetMovie(m.Movie);

                    break;
                case MSV::SeriesSuggestion s:
                    contentItem = vodService.Series.GetSeries(s.Series);

                    break;
                default:
                    throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
            }

            if (canChangeWatchlistState)
            {
                contentItem.CanChangeWatchlistState = true;
                contentItem.IsOnWatchlist = false;
                contentItem.IsChangingState = false;
            }
            else
                contentItem.CanChangeWatchlistState = false;

            return contentItem;
        }

        /// <summary>
        /// Loads the suggestions of the item at the given path (a collection, movie or episode)
        /// lazily: six slots, filled by one request when any of them is asked for.
        /// </summary>
        internal LazyList<IContentItem> GetSuggestions(Tenant tenant, string path)
        {
            // loadItems is declared before the list so the list's callback can capture it. The
            // block is assigned below, before the list is returned, so any post made through the
            // returned list reaches it.
            var loadItems = default(ActionBlock<int>);
            var suggestions = new LazyList<IContentItem>(6, (index) => loadItems.Post(index), new List<IContentItem>());

            loadItems = new ActionBlock<int>(async (index) =>
            {
                // Out-of-range and already filled (non-null) slots are ignored. Because the block
                // handles posts one at a time, reads that queued during the first request find
                // their slot filled and send nothing.
                if (index < 0 || index >= suggestions.Count || suggestions[index] != null)
                    return;

                try
                {
                    var accessToken = await vodService.Authentication.GetAccessTokenAsync().ConfigureAwait(false);

                    // take=6 matches the six slots the list starts with.
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + path + "/suggestions" + "?take=6");
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType").ConfigureAwait(false), accessToken);
                    requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                    var responseMessage = await vodService.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);
                    responseMessage.EnsureSuccessStatusCode();

                    var responseContent = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var responseModel = JsonConvert.DeserializeObject<List<MSV::Suggestion>>(responseContent);

                    // The count is first trimmed to what the API returned, so four suggestions
                    // leave four slots, which are then stored from index 0.
                    suggestions.SetCount(responseModel.Count());
                    suggestions.SetRange(0, responseModel.Select(s => GetSuggestion(s, tenant.Features.Contains(Feature.Watchlist))));
                }
                catch
                {
                    // Any failure, including a non-success status from EnsureSuccessStatusCode,
                    // empties the list instead of throwing. Later reads then fall outside the
                    // range and do nothing.
                    suggestions.SetCount(0);
                }
            });

            return suggestions;
        }
    }
}
