/*
 * Runs catalogue searches against the tenant API's search endpoints and turns each JSON response
 * into content items grouped into typed result parts. Each public entry point first awaits the
 * tenant and an access token from the shared vodService, then builds a GET request with an
 * Authorization header whose scheme is read from storage and an Accept-Language header from the
 * configured language. Free-text searches and the no-text browse search attach a lazily built
 * ContentFilter whose BaseQuery and BaseTypeQuery strings are later handed back to FilterAsync,
 * which appends the user's filter choices and repeats the request. GetSearchResultItem is the
 * shared step that converts every raw result into a content item. Suggestions come from a separate
 * endpoint as plain strings.
 */
using PrileFen.App.Common.Services.Vod.Categories;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.Genres;
using PrileFen.App.Common.Services.Vod.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Search;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace PrileFen.App.Common.Services.Vod.Search {

    /// <summary>
    /// Entry point for search and suggestion calls; it keeps no state of its own beyond the owning
    /// service, so each call builds its request from scratch.
    /// </summary>
    public class SearchService {

        /// <summary>
        /// Supplies the tenant, authentication, storage, HTTP client, configuration and the
        /// per-kind services that turn raw items into content items.
        /// </summary>
        private readonly VodService vodService;

        /// <summary>
        /// Internal, so instances are created by the owning service and share its HTTP client and
        /// caches.
        /// </summary>
        internal SearchService(VodService vodService) {
            this.vodService = vodService;
        }

        /// <summary>
        /// Sends one free-text search in the given mode, groups the results into parts and, outside
        /// the television app, attaches a filter provider built from the returned facets. An
        /// All-mode search with no hits is repeated once in Any mode.
        /// </summary>
        private async Task<SearchResult> SearchAsync(string search, SearchMode mode) {
            Tenant tenant = await this.vodService.GetTenantAsync();

            string accessToken = await this.vodService.Authentication.GetAccessTokenAsync();

            // Fixed page size for free-text results; this value also ends up in the filter's
            // BaseQuery, so filtered re-queries use the same size.
            var take = 50;

            // The search text is URL-encoded, so a query like "red car" becomes "search=red+car";
            // the mode is written by its enum member name.
            string baseQuery = $"take={take}&search={HttpUtility.UrlEncode(search)}&mode={mode}";

            // Each kind is sent as a repeated "kinds" parameter, giving
            // "&kinds=Collection&kinds=Episode..." by enum names; Person is included here but not
            // in the browse search below.
            var typeQuery = string.Empty;
            typeQuery += $"&kinds={SearchResultItemKind.Collection}";
            typeQuery += $"&kinds={SearchResultItemKind.Episode}";
            typeQuery += $"&kinds={SearchResultItemKind.Movie}";
            typeQuery += $"&kinds={SearchResultItemKind.Season}";
            typeQuery += $"&kinds={SearchResultItemKind.Series}";
            typeQuery += $"&kinds={SearchResultItemKind.Person}";

            var query = baseQuery + typeQuery;

            // Facets are only requested when they will feed a filter, which the television app
            // never gets.
            var facetQuery = string.Empty;

            // Language and category facets are requested for any tenant; the television branch
            // leaves facetQuery empty and skips the filter provider at the end.
            if (this.vodService.Options.ClientKind != ClientKind.TelevisionApp) {
                facetQuery += $"&facets={FacetKind.Category}";
                facetQuery += $"&facets={FacetKind.AudioLanguage}";
                facetQuery += $"&facets={FacetKind.AudioDescriptionLanguage}";
                facetQuery += $"&facets={FacetKind.SubtitleLanguage}";
                facetQuery += $"&facets={FacetKind.ClosedCaptionLanguage}";

                // Genre, country, age and date facets only matter for movie or series catalogues,
                // so they are requested only when the tenant offers at least one of those.
                if (tenant.Content.Contains(ContentKind.Movies) || tenant.Content.Contains(ContentKind.Series)) {
                    facetQuery += $"&facets={FacetKind.Genre}";
                    facetQuery += $"&facets={FacetKind.ProductionCountry}";
                    facetQuery += $"&facets={FacetKind.AgeRecommendation}";
                    facetQuery += $"&facets={FacetKind.AgeRating}";
                    facetQuery += $"&facets={FacetKind.Date}";
                }
            }

            // Final URL has the form
            // "{TenantApiUri}/{tenantId}/search?take=50&search=...&mode=...&kinds=...&facets=...".
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?" + query + facetQuery);

            // The token scheme comes from storage under "TokenType" rather than a fixed "Bearer";
            // this await runs before the try, so a storage failure is not wrapped in
            // ServiceException.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            // The language tag is lowercased before it is sent as Accept-Language.
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            // Everything inside, including the ServiceException raised for a non-success status
            // and any failure from the retry below, leaves the method wrapped in a new
            // ServiceException.
            try {
                var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode) {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseContent = await responseMessage.Content.ReadAsStringAsync();

                // The raw results are polymorphic items; GetSearchResultItem relies on their
                // runtime subtype to decide what to build.
                var searchResults = Newtonsoft.Json.JsonConvert.DeserializeObject<SearchResults>(responseContent);

                // The watchlist flag is read from the tenant's feature list once per item and
                // passed down so every item gets the same watchlist capability.
                var searchResultItems = searchResults.Results.Select(s => this.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))).ToList();

                var searchResultParts = new List<SearchResultPart>();

                // Fallback when All mode finds nothing: the same text is retried in Any mode. Any
                // mode never reaches this branch, so there is at most one retry per call.
                if (mode == SearchMode.All && searchResults.Results.Count() == 0) {
                    return await this.SearchAsync(search, SearchMode.Any);
                }

                // Movies form a part only when the tenant offers movies, so movie hits are dropped
                // for a series-only tenant.
                if (tenant.Content.Contains(ContentKind.Movies) && searchResultItems.OfType<Movie>().Any()) {
                    searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Movies, ContentItems = searchResultItems.OfType<Movie>().ToList() });
                }

                // At most one of Series, Seasons or Episodes becomes a part, chosen in that order
                // of priority; for example results with 2 seasons and 3 episodes and no series
                // yield only a Seasons part with the episodes dropped.
                if (tenant.Content.Contains(ContentKind.Series)) {
                    if (searchResultItems.OfType<Series.Series>().Any()) {
                        searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Series, ContentItems = searchResultItems.OfType<Series.Series>().ToList() });
                    }
                    else if (searchResultItems.OfType<Season>().Any()) {
                        searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Seasons, ContentItems = searchResultItems.OfType<Season>().ToList() });
                    }
                    else if (searchResultItems.OfType<Episode>().Any()) {
                        searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Episodes, ContentItems = searchResultItems.OfType<Episode>().ToList() });
                    }
                }

                // Collections and persons are not tied to a tenant content kind, so they form
                // parts whenever they appear. Parts are ordered movies, series group, collections,
                // persons.
                if (searchResultItems.OfType<Collection>().Any()) {
                    searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Collections, ContentItems = searchResultItems.OfType<Collection>().ToList() });
                }

                if (searchResultItems.OfType<Person>().Any()) {
                    searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Persons, ContentItems = searchResultItems.OfType<Person>().ToList() });
                }

                var searchResult = new SearchResult {
                    Parts = searchResultParts
                };

                // The television app gets parts only; SupportsFilter stays at its default and no
                // provider is set, matching the empty facet query.
                if (this.vodService.Options.ClientKind == ClientKind.TelevisionApp)  {
                    return searchResult;
                }

                // The provider closes over the deserialized facets and the query strings, so each
                // call builds a fresh ContentFilter from this one response without another
                // request.
                searchResult.SupportsFilter = true;
                // Free-text filtering has no paging, ordering or type choice, hence the empty
                // lists and null order below.
                searchResult.FilterProvider = delegate () {
                    ContentFilter filter = new ContentFilter {
                        BaseQuery = baseQuery,
                        BaseTypeQuery = typeQuery,
                        IsPaginationEnabled = false,
                        AvailableOrders = new List<ContentOrder>(),
                        Order = null,
                        AvailableTypes = new List<ContentType>(),
                        Types = new List<ContentType>()
                    };

                    // Each facet list is mapped through the matching service; a missing facet list
                    // becomes an empty list instead of null.
                    filter.AvailableCategories = searchResults.Facets.Categories != null ? searchResults.Facets.Categories.Select(c => this.vodService.Categories.GetCategory(c)).ToList() as List<Category> : new List<Category>();
                    filter.AvailableGenres = searchResults.Facets.Genres != null ? searchResults.Facets.Genres.Select(g => this.vodService.Genres.GetGenre(g)).ToList() as List<Genre> : new List<Genre>();

                    filter.AvailableAudioLanguages = searchResults.Facets.AudioLanguages != null ? searchResults.Facets.AudioLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();
                    filter.AvailableAudioDescriptionLanguages = searchResults.Facets.AudioDescriptionLanguages != null ? searchResults.Facets.AudioDescriptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();
                    filter.AvailableSubtitleLanguages = searchResults.Facets.SubtitleLanguages != null ? searchResults.Facets.SubtitleLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();
                    filter.AvailableClosedCaptionLanguages = searchResults.Facets.ClosedCaptionLanguages != null ? searchResults.Facets.ClosedCaptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();

                    // Age recommendations come as a list of ranges, while the age rating below is
                    // a single range that stays null when absent.
                    filter.AvailableAgeRecommendations = searchResults.Facets.AgeRecommendations != null ? searchResults.Facets.AgeRecommendations.Select(a => new AgeRecommendationRange { Minimum = a.Minimum, Maximum = a.Maximum }).ToList() : new List<Pages.AgeRecommendationRange>();
                    filter.AvailableAgeRating = searchResults.Facets.AgeRating != null ? new Pages.AgeRatingRange { Minimum = searchResults.Facets.AgeRating.Minimum, Maximum = searchResults.Facets.AgeRating.Maximum } : null;

                    filter.AvailableProductionCountries = searchResults.Facets.ProductionCountries != null ? searchResults.Facets.ProductionCountries.Select(c => this.vodService.Geography.GetCountry(c)).ToList() as List<Country> : new List<Country>();
                    // Each date facet gets a display title from its bounds, for example StartYear
                    // 1990 and EndYear 1999 give "1990 - 1999".
                    filter.AvailableDates = searchResults.Facets.Dates != null ? searchResults.Facets.Dates.Select(d => new DateRange { StartYear = d.StartYear, EndYear = d.EndYear, Title = $"{d.StartYear} - {d.EndYear}" }).ToList() : new List<DateRange>();

                    return filter;
                };

                return searchResult;
            }
            catch (Exception ex) {
                throw new ServiceException(ex);
            }
        }

        /// <summary>
        /// Maps one raw result to its content item by its runtime subtype using the matching
        /// service. When the watchlist feature is on, movies, episodes, seasons, series and
        /// collections are marked changeable, not on the watchlist and not changing state;
        /// watchlist membership is not read here. Persons can never change watchlist state. Any
        /// other subtype throws a Validation ServiceException, which the browse search's tasks
        /// swallow and the other callers wrap again.
        /// </summary>
        internal IContentItem GetSearchResultItem(SearchResultItem searchResultItem, bool canChangeWatchlistState) {
            if (searchResultItem is MovieSearchResultItem movieSearchResultItem) {
                var movie = this.vodService.Videos.GetMovie(movieSearchResultItem.Movie);
                if (canChangeWatchlistState) {
                    movie.CanChangeWatchlistState = true;
                    movie.IsOnWatchlist = false;
                    movie.IsChangingState = false;
                }
                else {
                    movie.CanChangeWatchlistState = false;
                }
                return movie;
            }
            else if (searchResultItem is EpisodeSearchResultItem episodeSearchResultItem) {
                var episode = this.vodService.Videos.GetEpisode(episodeSearchResultItem.Episode);
                if (canChangeWatchlistState) {
                    episode.CanChangeWatchlistState = true;
                    episode.IsOnWatchlist = false;
                    episode.IsChangingState = false;
                }
                else {
                    episode.CanChangeWatchlistState = false;
                }
                return episode;
            }
            else if (searchResultItem is SeasonSearchResultItem seasonSearchResultItem) {
                var season = this.vodService.Seasons.GetSeason(seasonSearchResultItem.Season);
                if (canChangeWatchlistState) {
                    season.CanChangeWatchlistState = true;
                    season.IsOnWatchlist = false;
                    season.IsChangingState = false;
                }
                else {
                    season.CanChangeWatchlistState = false;
                }
                return season;
            }
            else if (searchResultItem is SeriesSearchResultItem seriesSearchResultItem) {
                var series = this.vodService.Series.GetSeries(seriesSearchResultItem.Series);
                if (canChangeWatchlistState) {
                    series.CanChangeWatchlistState = true;
                    series.IsOnWatchlist = false;
                    series.IsChangingState = false;
                }
                else {
                    series.CanChangeWatchlistState = false;
                }
                return series;
            }
            else if (searchResultItem is CollectionSearchResultItem collectionSearchResultItem) {
                var collection = this.vodService.Collections.GetCollection(collectionSearchResultItem.Collection);
                if (canChangeWatchlistState) {
                    collection.CanChangeWatchlistState = true;
                    collection.IsOnWatchlist = false;
                    collection.IsChangingState = false;
                }
                else {
                    collection.CanChangeWatchlistState = false;
                }
                return collection;
            }
            else if (searchResultItem is PersonSearchResultItem personSearchResultItem) {
                var person = this.vodService.Persons.GetPerson(personSearchResultItem.Person);
                person.CanChangeWatchlistState = false;
                return person;
            }
            else {
                throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
            }
        }

        /// <summary>
        /// Returns up to maximum suggestion strings for partial input; maximum is passed through as
        /// the take parameter unchanged.
        /// </summary>
        public async Task<IEnumerable<string>> SuggestAsync(string search, int maximum) {
            // Input that is null, blank or shorter than three characters returns an empty list
            // without any network call: "ab" returns nothing, "abc" sends a request; padded text
            // such as " ab " is four characters and is sent.
            if (string.IsNullOrWhiteSpace(search) || search.Length < 3) {
                return new List<string>();
            }

            var tenant = await this.vodService.GetTenantAsync();

            string accessToken = await this.vodService.Authentication.GetAccessTokenAsync();

            // Requests all six kinds but no mode or facets, with the text URL-encoded as in the
            // full search.
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search/suggest?take={maximum}&search={HttpUtility.UrlEncode(search)}&kinds={SearchResultItemKind.Collection}&kinds={SearchResultItemKind.Person}&kinds={SearchResultItemKind.Season}&kinds={SearchResultItemKind.Series}&kinds={SearchResultItemKind.Episode}&kinds={SearchResultItemKind.Movie}");

            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            try {
                var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode) {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseContent = await responseMessage.Content.ReadAsStringAsync();

                // The suggest endpoint is read as a plain JSON array of strings.
                var suggestions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(responseContent);

                return suggestions;
            }
            catch (Exception ex) {
                throw new ServiceException(ex);
            }
        }

        /// <summary>
        /// Public free-text search always starts in All mode, so callers get the automatic Any-mode
        /// fallback of the private overload.
        /// </summary>
        public Task<SearchResult> SearchAsync(string search) {
            return this.SearchAsync(search, SearchMode.All);
        }

        /// <summary>
        /// Builds the no-text browse result: up to three independent requests run in parallel, one
        /// for filter facets outside the television app and one each for top movies and top series
        /// when the tenant offers them. Each task swallows its own failure, so a failed request
        /// only leaves its part or its filter missing.
        /// </summary>
        public async Task<SearchResult> SearchAsync() {
            var tenant = await this.vodService.GetTenantAsync();

            string accessToken = await this.vodService.Authentication.GetAccessTokenAsync();

            try {
                // Collects whichever tasks apply to this tenant and client so a single WhenAll can
                // wait for all of them.
                var tasks = new List<Task>();

                // Shared across tasks: the facet task sets the filter fields on it while Parts are
                // set only after all tasks finish.
                var searchResult = new SearchResult();

                if (this.vodService.Options.ClientKind != ClientKind.TelevisionApp) {
                    tasks.Add(Task.Run(async delegate () {
                        try {
                            // Page size used for later filtered pages through BaseQuery; the facet
                            // request itself asks for zero items.
                            var take = 24;

                            // Person is left out here, unlike the free-text search, so browse
                            // filtering only covers catalogue content.
                            var typeQuery = string.Empty;
                            typeQuery += $"&kinds={SearchResultItemKind.Collection}";
                            typeQuery += $"&kinds={SearchResultItemKind.Episode}";
                            typeQuery += $"&kinds={SearchResultItemKind.Movie}";
                            typeQuery += $"&kinds={SearchResultItemKind.Season}";
                            typeQuery += $"&kinds={SearchResultItemKind.Series}";

                            // No search text in browse mode, so the query part stays empty and
                            // BaseQuery ends up as "take=24".
                            var query = string.Empty;

                            var facetQuery = string.Empty;
                            // The Kind facet is requested only here; its values decide which
                            // content types the filter offers below.
                            facetQuery += $"&facets={FacetKind.Kind}";
                            facetQuery += $"&facets={FacetKind.Category}";
                            facetQuery += $"&facets={FacetKind.AudioLanguage}";
                            facetQuery += $"&facets={FacetKind.AudioDescriptionLanguage}";
                            facetQuery += $"&facets={FacetKind.SubtitleLanguage}";
                            facetQuery += $"&facets={FacetKind.ClosedCaptionLanguage}";

                            if (tenant.Content.Contains(ContentKind.Movies) || tenant.Content.Contains(ContentKind.Series)) {
                                facetQuery += $"&facets={FacetKind.Genre}";
                                facetQuery += $"&facets={FacetKind.ProductionCountry}";
                                facetQuery += $"&facets={FacetKind.AgeRecommendation}";
                                facetQuery += $"&facets={FacetKind.AgeRating}";
                                facetQuery += $"&facets={FacetKind.Date}";
                            }

                            // The interpolation "{0}" writes the literal number, so this sends
                            // "take=0" and asks only for facets.
                            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?take={0}" + query + typeQuery + facetQuery);

                            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                            var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);

                            // A non-success status throws here and is swallowed by the catch,
                            // leaving the result without filter support.
                            responseMessage.EnsureSuccessStatusCode();

                            var responseContent = await responseMessage.Content.ReadAsStringAsync();

                            var initialSearchResults = Newtonsoft.Json.JsonConvert.DeserializeObject<SearchResults>(responseContent);

                            // Browse filtering allows ordering by new, trending, ascending or
                            // descending, with ascending preset below.
                            var availableOrders = new List<ContentOrder> {
                            ContentOrder.New,
                            ContentOrder.Trending,
                            ContentOrder.Ascending,
                            ContentOrder.Descending
                        };

                            // Available types are every kind the facet reports, while the
                            // preselected types include only movies, series and collections; for
                            // example kinds Movie and Episode give available Movie and Episode but
                            // preselect only Movie.
                            var availableContentTypes = new List<ContentType>();
                            var contentTypes = new List<ContentType>();

                            // A missing Kinds facet makes these checks throw, which the catch
                            // turns into a result without a filter.
                            if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Movie)) {
                                availableContentTypes.Add(ContentType.Movie);
                                contentTypes.Add(ContentType.Movie);
                            }

                            if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Series)) {
                                availableContentTypes.Add(ContentType.Series);
                                contentTypes.Add(ContentType.Series);
                            }

                            if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Season)) {
                                availableContentTypes.Add(ContentType.Season);
                            }

                            if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Episode)) {
                                availableContentTypes.Add(ContentType.Episode);
                            }

                            if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Collection)) {
                                availableContentTypes.Add(ContentType.Collection);
                                contentTypes.Add(ContentType.Collection);
                            }

                            // Set inside the task, so filter support appears only when the facet
                            // request and its parsing succeeded.
                            searchResult.SupportsFilter = true;
                            // Unlike the free-text filter, this one enables pagination and carries
                            // orders and types, all captured from this single facet response.
                            searchResult.FilterProvider = () => {
                                ContentFilter filter = new ContentFilter {
                                    BaseQuery = $"take={take}{query}",
                                    BaseTypeQuery = typeQuery,
                                    IsPaginationEnabled = true,
                                    AvailableOrders = availableOrders,
                                    Order = ContentOrder.Ascending,
                                    AvailableTypes = availableContentTypes,
                                    Types = contentTypes
                                };

                                filter.AvailableCategories = initialSearchResults.Facets.Categories != null ? initialSearchResults.Facets.Categories.Select(c => this.vodService.Categories.GetCategory(c)).ToList() as List<Category> : new List<Category>();
                                filter.AvailableGenres = initialSearchResults.Facets.Genres != null ? initialSearchResults.Facets.Genres.Select(g => this.vodService.Genres.GetGenre(g)).ToList() as List<Genre> : new List<Genre>();

                                filter.AvailableAudioLanguages = initialSearchResults.Facets.AudioLanguages != null ? initialSearchResults.Facets.AudioLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();
                                filter.AvailableAudioDescriptionLanguages = initialSearchResults.Facets.AudioDescriptionLanguages != null ? initialSearchResults.Facets.AudioDescriptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();
                                filter.AvailableSubtitleLanguages = initialSearchResults.Facets.SubtitleLanguages != null ? initialSearchResults.Facets.SubtitleLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();
                                filter.AvailableClosedCaptionLanguages = initialSearchResults.Facets.ClosedCaptionLanguages != null ? initialSearchResults.Facets.ClosedCaptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList() as List<Language> : new List<Language>();

                                filter.AvailableAgeRecommendations = initialSearchResults.Facets.AgeRecommendations != null ? initialSearchResults.Facets.AgeRecommendations.Select(a => new AgeRecommendationRange { Minimum = a.Minimum, Maximum = a.Maximum }).ToList() : new List<Pages.AgeRecommendationRange>();
                                filter.AvailableAgeRating = initialSearchResults.Facets.AgeRating != null ? new Pages.AgeRatingRange { Minimum = initialSearchResults.Facets.AgeRating.Minimum, Maximum = initialSearchResults.Facets.AgeRating.Maximum } : null;

                                filter.AvailableProductionCountries = initialSearchResults.Facets.ProductionCountries != null ? initialSearchResults.Facets.ProductionCountries.Select(c => this.vodService.Geography.GetCountry(c)).ToList() as List<Country> : new List<Country>();
                                filter.AvailableDates = initialSearchResults.Facets.Dates != null ? initialSearchResults.Facets.Dates.Select(d => new DateRange { StartYear = d.StartYear, EndYear = d.EndYear, Title = $"{d.StartYear} - {d.EndYear}" }).ToList() : new List<DateRange>();

                                return filter;
                            };
                        }
                        catch {
                            // do nothing as this is just an additional feature
                        }
                    }));
                }

                // Assigned from the background task and read only after WhenAll, which ensures the
                // task has finished before the value is used.
                SearchResultPart movieSuggestion = null;
                if (tenant.Content.Contains(ContentKind.Movies)) {
                    tasks.Add(Task.Run(async delegate () {
                        try {
                            // Fetches the 12 movies with the highest impression score, in
                            // descending order.
                            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?kinds={SearchResultItemKind.Movie}&take={12}&orderBy={SearchResultProperty.ImpressionScore}&sortDirection={SortDirection.Descending}");

                            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                            var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);

                            responseMessage.EnsureSuccessStatusCode();

                            var responseContent = await responseMessage.Content.ReadAsStringAsync();

                            var movieSearchResults = Newtonsoft.Json.JsonConvert.DeserializeObject<SearchResults>(responseContent);

                            var items = movieSearchResults.Results.Select(s => this.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))).ToList();

                            // An empty response leaves the slot null so no empty part is added.
                            if (items.Any()) {
                                movieSuggestion = new SearchResultPart { Kind = SearchResultsKind.TrendingMovies, ContentItems = items };
                            }
                        }
                        catch {
                            // do nothing as this is just an additional feature
                        }
                    }));
                }

                // Same pattern as the movie slot, filled by the series task and read after
                // WhenAll.
                SearchResultPart seriesSuggestion = null;
                if (tenant.Content.Contains(ContentKind.Series)) {
                    tasks.Add(Task.Run(async delegate () {
                        try {
                            // Fetches the 12 series with the highest impression score, in
                            // descending order.
                            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?kinds={SearchResultItemKind.Series}&take={12}&orderBy={SearchResultProperty.ImpressionScore}&sortDirection={SortDirection.Descending}");

                            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                            var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);

                            responseMessage.EnsureSuccessStatusCode();

                            var responseContent = await responseMessage.Content.ReadAsStringAsync();

                            var seriesSearchResults = Newtonsoft.Json.JsonConvert.DeserializeObject<SearchResults>(responseContent);

                            var items = seriesSearchResults.Results.Select(s => this.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))).ToList();

                            if (items.Any()) {
                                seriesSuggestion = new SearchResultPart { Kind = SearchResultsKind.TrendingSeries, ContentItems = items };
                            }
                        }
                        catch {
                            // do nothing as this is just an additional feature
                        }
                    }));
                }

                // Since each task catches its own exceptions, this wait completes even when some
                // requests fail.
                await Task.WhenAll(tasks);

                // Parts are only the trending rows, movies first and then series; the facet task
                // contributes the filter but no part.
                var searchResultParts = new List<SearchResultPart>();

                if (movieSuggestion != null) {
                    searchResultParts.Add(movieSuggestion);
                }

                if (seriesSuggestion != null) {
                    searchResultParts.Add(seriesSuggestion);
                }

                searchResult.Parts = searchResultParts;

                return searchResult;
            }
            catch (Exception ex) {
                throw new ServiceException(ex);
            }
        }

        /// <summary>
        /// Re-runs a search with the user's filter choices appended to the base query strings that
        /// the filter provider stored in the filter. The response is grouped into parts by the same
        /// rules as the free-text search, without the Any-mode fallback and without a new filter
        /// provider. The tenant and token awaits sit before the try, so their failures are not
        /// wrapped.
        /// </summary>
        public async Task<IEnumerable<SearchResultPart>> FilterAsync(ContentFilter filter) {
            var tenant = await this.vodService.GetTenantAsync();

            string accessToken = await this.vodService.Authentication.GetAccessTokenAsync();

            try {
                string query = string.Empty;

                // Multi-select filters become repeated parameters: categories with ids 4 and 9 add
                // "&categoryIds=4&categoryIds=9".
                if (filter.Categories.Any()) {
                    query += string.Concat(filter.Categories.Select(c => $"&categoryIds=" + c.Id));
                }

                if (filter.Genres.Any()) {
                    query += string.Concat(filter.Genres.Select(c => $"&genreIds=" + c.Id));
                }

                // Single-select filters add one parameter each and are skipped when null; ids are
                // appended without URL encoding.
                if (filter.AudioLanguage != null) {
                    query += $"&audioLanguageId=" + filter.AudioLanguage.Id;
                }

                if (filter.AudioDescriptionLanguage != null) {
                    query += $"&audioDescriptionLanguageId=" + filter.AudioDescriptionLanguage.Id;
                }

                if (filter.SubtitleLanguage != null) {
                    query += $"&subtitleLanguageId=" + filter.SubtitleLanguage.Id;
                }

                if (filter.ClosedCaptionLanguage != null) {
                    query += $"&closedCaptionLanguageId=" + filter.ClosedCaptionLanguage.Id;
                }

                // An age recommendation always sends both bounds together, while the two age
                // rating bounds below are sent independently when set.
                if (filter.AgeRecommendation != null) {
                    query += $"&minimumAgeRecommendation={filter.AgeRecommendation.Minimum}&maximumAgeRecommendation={filter.AgeRecommendation.Maximum}";
                }

                if (filter.MinimumAgeRating.HasValue) {
                    query += $"&minimumAgeRating={filter.MinimumAgeRating}";
                }

                if (filter.MaximumAgeRating.HasValue) {
                    query += $"&maximumAgeRating={filter.MaximumAgeRating}";
                }

                if (filter.ProductionCountry != null) {
                    query += $"&productionCountryId=" + filter.ProductionCountry.Id;
                }

                // A date range sends both years, for example "&startYear=1990&endYear=1999".
                if (filter.Date != null) {
                    query += $"&startYear={filter.Date.StartYear}&endYear={filter.Date.EndYear}";
                }

                // Combines the stored BaseQuery and BaseTypeQuery with the filter parameters, so a
                // free-text filter keeps its search text and mode and a browse filter keeps
                // "take=24".
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/search?" + filter.BaseQuery + filter.BaseTypeQuery + query);

                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode) {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseContent = await responseMessage.Content.ReadAsStringAsync();

                var searchResults = Newtonsoft.Json.JsonConvert.DeserializeObject<SearchResults>(responseContent);

                // Watchlist capability is taken from the tenant as in the other searches.
                var searchResultItems = searchResults.Results.Select(s => this.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))).ToList();

                var searchResultParts = new List<SearchResultPart>();

                // Grouping matches the free-text search: movies only for movie tenants, at most
                // one of series, seasons or episodes, then collections and persons.
                if (tenant.Content.Contains(ContentKind.Movies) && searchResultItems.OfType<Movie>().Any()) {
                    searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Movies, ContentItems = searchResultItems.OfType<Movie>().ToList() });
                }

                if (tenant.Content.Contains(ContentKind.Series)) {
                    if (searchResultItems.OfType<Series.Series>().Any()) {
                        searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Series, ContentItems = searchResultItems.OfType<Series.Series>().ToList() });
                    }
                    else if (searchResultItems.OfType<Season>().Any()) {
                        searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Seasons, ContentItems = searchResultItems.OfType<Season>().ToList() });
                    }
                    else if (searchResultItems.OfType<Episode>().Any()) {
                        searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Episodes, ContentItems = searchResultItems.OfType<Episode>().ToList() });
                    }
                }

                if (searchResultItems.OfType<Collection>().Any()) {
                    searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Collections, ContentItems = searchResultItems.OfType<Collection>().ToList() });
                }

                if (searchResultItems.OfType<Person>().Any()) {
                    searchResultParts.Add(new SearchResultPart { Kind = SearchResultsKind.Persons, ContentItems = searchResultItems.OfType<Person>().ToList() });
                }

                // An empty list means no result matched the filter; no retry is attempted.
                return searchResultParts;
            }
            catch (Exception ex) {
                throw new ServiceException(ex);
            }
        }
    }
}
