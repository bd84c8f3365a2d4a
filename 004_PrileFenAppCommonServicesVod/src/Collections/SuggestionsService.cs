using System;
using System.Net.Http;
using System.Net.Http.Headers;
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
        /// Maps a polymorphic suggestion to its content item; only collections, movies and series
        /// are accepted, anything else throws a validation ServiceException.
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

            // Suggestions carry no watchlist state, so when the feature is on they start as not on
            // the watchlist.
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
    }
}
