/*
 * Fetches a collection from the tenant API and turns it, with its items, into the public content
 * model. GetCollectionAsync loads the tenant and an access token, requests the collection, and
 * maps it through GetCollection. It then requests the items and maps each one through
 * GetCollectionItem, which hands movies, series, seasons and episodes to the sibling services on
 * the shared VodService. Watchlist and suggestion support follow the tenant's feature list, and a
 * failure of either request reaches the caller as a ServiceException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MV = PrileFen.App.Common.Services.Vod.Models.Tenant.Collections;
using MSG = PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions;

namespace PrileFen.App.Common.Services.Vod.Collections
{
    public class CollectionsService
    {
        private readonly VodService vodService;

        internal CollectionsService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Picks the mapper by the item's runtime type: nested collections come back through
        /// GetCollection and the rest through the Videos, Series and Seasons services. The
        /// watchlist flag is then applied the same way to every kind.
        /// </summary>
        private IContentItem GetCollectionItem(MV::CollectionItem collectionItem, bool canChangeWatchlistState)
        {
            IContentItem contentItem;

            switch (collectionItem)
            {
                case MV::CollectionCollectionItem i:
                    contentItem = GetCollection(i.Collection);

                    break;
                case MV::MovieCollectionItem i:
                    contentItem = vodService.Videos.GetMovie(i.Movie);

                    break;
                case MV::SeriesCollectionItem i:
                    contentItem = vodService.Series.GetSeries(i.Series);

                    break;
                case MV::SeasonCollectionItem i:
                    contentItem = vodService.Seasons.GetSeason(i.Season);

                    break;
                case MV::EpisodeCollectionItem i:
                    contentItem = vodService.Videos.GetEpisode(i.Episode);

                    break;
                // An item of any other subtype aborts the mapping of all items, and the catch
                // around the items request in GetCollectionAsync passes this exception into a new
                // ServiceException.
                default:
                    throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
            }

            // When the watchlist is allowed, each item starts as not on the watchlist and not
            // changing state, because IsOnWatchlist is set to false rather than taken from the
            // item. Otherwise only the permission flag is cleared.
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
        /// Builds the collection from the model alone, without a request. Title logos are created
        /// only when their URIs are present, a missing partner list becomes an empty list, every
        /// image comes from the same artwork URIs, and the summaries and runtime stay null.
        /// GetCollectionAsync fills in the watchlist state, web link, items and suggestions
        /// afterwards.
        /// </summary>
        internal Collection GetCollection(MV::Collection collection)
        {
            return new Collection
            {
                Id = collection.Id,
                Title = collection.Title,
                DarkTitleLogo = collection.DarkTitleLogoUri != null ? new SvgImage { Uri = collection.DarkTitleLogoUri } : null,
                LightTitleLogo = collection.LightTitleLogoUri != null ? new SvgImage { Uri = collection.LightTitleLogoUri } : null,
                Synopsis = collection.Synopsis,
                PartnersTitle = collection.PartnersTitle,
                PartnerLogos = collection.PartnerLogoUris != null ? collection.PartnerLogoUris.Select(l => new SvgImage { Uri = l }).ToList() : new List<SvgImage>(),
                BackgroundImage = vodService.Artworks.GetBackgroundImage(collection.ArtworkUris),
                FullTitle = collection.Title,
                ShortTitle = collection.Title,
                FullMetadataSummary = null,
                ShortMetadataSummary = null,
                Teaser = collection.Teaser,
                Summary = collection.Synopsis,
                Runtime = null,
                Indicator = new SymbolIndicator(),
                ThumbnailImage = vodService.Artworks.GetThumbnailImage(collection.ArtworkUris),
                TeaserImage = vodService.Artworks.GetTeaserImage(collection.ArtworkUris),
                PortraitCoverImage = vodService.Artworks.GetPortraitCoverImage(collection.ArtworkUris),
                LandscapeCoverImage = vodService.Artworks.GetLandscapeCoverImage(collection.ArtworkUris),
                VideoUri = vodService.Artworks.GetVideoUri(collection.ArtworkUris),
            };
        }

        /// <summary>
        /// idOrUriId goes into the URL unchanged, while the later items request uses the Id
        /// returned in the response.
        /// </summary>
        public async Task<Collection> GetCollectionAsync(string idOrUriId)
        {
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);
            var accessToken = await vodService.Authentication.GetAccessTokenAsync().ConfigureAwait(false);

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/collections/" + idOrUriId);
            // The scheme comes from the stored TokenType value and is paired with the token
            // fetched once above; both are reused for the items request.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType").ConfigureAwait(false), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            Collection result;

            try
            {
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);

                // A non-success status throws here, but the catch below passes it into a new
                // ServiceException, so the caller never sees it directly.
                if (!responseMessage.IsSuccessStatusCode)
                    throw new ServiceException(responseMessage.StatusCode);

                var responseContent = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                var responseModel = JsonConvert.DeserializeObject<MV::Collection>(responseContent);

                result = GetCollection(responseModel);

                // Watchlist state is copied from the response only when the tenant has the
                // Watchlist feature; otherwise the collection is just marked as not changeable.
                if (tenant.Features.Contains(Feature.Watchlist))
                {
                    result.CanChangeWatchlistState = true;
                    result.IsOnWatchlist = responseModel.IsOnWatchlist;
                    result.IsChangingState = false;
                }
                else
                    result.CanChangeWatchlistState = false;

                // The web link prefers UriId and falls back to Id when UriId is blank. It uses the
                // tenant's parent domain when one is set, else its own domain. For example, a null
                // ParentDomain and an empty UriId give a link built from Domain and Id.
                if (!string.IsNullOrWhiteSpace(responseModel.UriId))
                    result.WebClientUri = "https://" + (tenant.ParentDomain ?? tenant.Domain) + "/collections/" + responseModel.UriId;
                else
                    result.WebClientUri = "https://" + (tenant.ParentDomain ?? tenant.Domain) + "/collections/" + responseModel.Id;
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }

            // The items are fetched in a second request only after the collection succeeded,
            // because the path needs result.Id.
            try
            {
                requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/collections/" + result.Id + "/items");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType").ConfigureAwait(false), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                    throw new ServiceException(responseMessage.StatusCode);

                var responseContent = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                var responseModel = JsonConvert.DeserializeObject<List<MV::CollectionItem>>(responseContent);

                // Every item is mapped eagerly, so one unknown item type fails the whole call.
                result.ContentItems = responseModel.Select(i => GetCollectionItem(i, tenant.Features.Contains(Feature.Watchlist))).ToList();
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }

            // Suggestions are attached as a lazy list; the request is made by the list's loader,
            // not here.
            if (tenant.Features.Contains(Feature.Suggestions))
            {
                result.Suggestions = vodService.Suggestions.GetSuggestions(tenant, "/collections/" + result.Id);
            }

            return result;
        }
    }
}
