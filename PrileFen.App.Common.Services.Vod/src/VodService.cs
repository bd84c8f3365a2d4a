/*
 * Acts as the hub of a video-on-demand client. It holds the HTTP client, configuration,
 * localization and storage, and most of its sub-services reach them through a reference to this
 * instance. It also fetches tenant-level data from the tenant and tenant-group APIs. The current
 * tenant ID comes from configuration or from the stored "TenantId"; the tenant is loaded once and
 * kept in a field until SelectTenantAsync clears it, and every tenant-content method calls
 * GetTenantAsync first to get the ID for its path. Responses are deserialized with Json.NET and
 * mapped onto the service's own types, with hex color strings turned into RGB values. On mobile
 * apps the tenant and navigation responses are also written to storage, so network failures can
 * fall back to them, and links are turned into typed targets by URL pattern or by model subtype.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PrileFen.App.Common.Services.Configuration;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod.Artworks;
using PrileFen.App.Common.Services.Vod.AgeRatings;
using PrileFen.App.Common.Services.Vod.Authentication;
using PrileFen.App.Common.Services.Vod.Categories;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.ContinueWatching;
using PrileFen.App.Common.Services.Vod.Events;
using PrileFen.App.Common.Services.Vod.Models.TenantGroup.Tenants;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Search;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Genres;
using PrileFen.App.Common.Services.Vod.Geography;
using PrileFen.App.Common.Services.Vod.Models.TenantGroup.TenantGroups;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Common.Services.Vod.VideoPurchases;
using PrileFen.App.Common.Services.Vod.VideoRentals;
using PrileFen.App.Common.Services.Vod.Watchlist;
using Newtonsoft.Json;
using SkiaSharp;

namespace PrileFen.App.Common.Services.Vod
{
    public class VodService
    {
        #region Fields

        /// <summary>
        /// Mapped tenant returned by GetTenantAsync; it stays set for the life of this instance
        /// until SelectTenantAsync sets it back to null, which makes the next GetTenantAsync call
        /// fetch again.
        /// </summary>
        private Tenant cachedTenant;
        /// <summary>
        /// Tenant list from the tenant group's sign-in endpoint, filled by the first successful
        /// GetTenantsAsync call and not cleared anywhere in this class, so later calls filter this
        /// same sequence instead of refetching. It holds a deferred LINQ projection, so each
        /// enumeration builds fresh Tenant objects from the deserialized sign-in data.
        /// </summary>
        private IEnumerable<Tenant> cachedTenants;
        /// <summary>
        /// Tenant group built by the first successful GetTenantGroupAsync call and reused
        /// afterwards; no code in this class resets it.
        /// </summary>
        private TenantGroup cachedTenantGroup;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The ClientKind in these options decides whether responses are cached to storage, whether
        /// external links become targets, and which clientKind value the navigation request sends.
        /// </summary>
        internal VodServiceOptions Options { get; private set; }
        /// <summary>
        /// Shared by every request in this class; each request message is built per call with its
        /// own headers.
        /// </summary>
        internal HttpClient HttpClient { get; private set; }
        internal ConfigurationService Configuration { get; private set; }
        internal LocalizationService Localization { get; private set; }
        /// <summary>
        /// Holds the selected "TenantId" and the "TokenType" used as the Authorization scheme. On
        /// mobile apps it also holds the "Cache:"-prefixed copies of tenant and navigation
        /// responses.
        /// </summary>
        internal IStorageService Storage { get; private set; }
        internal ArtworksService Artworks { get; private set; }
        internal AgeRatingsService AgeRatings { get; private set; }
        internal SeriesService Series { get; private set; }
        internal SuggestionsService Suggestions { get; private set; }
        internal CategoriesService Categories { get; private set; }
        internal GenresService Genres { get; private set; }
        internal GeographyService Geography { get; private set; }
        /// <summary>
        /// Supplies the access token that every tenant-content request in this class sends; it is
        /// constructed with this instance.
        /// </summary>
        public AuthenticationService Authentication { get; private set; }
        public CollectionsService Collections { get; private set; }
        public ContinueWatchingService ContinueWatching { get; private set; }
        public EventsService Events { get; private set; }
        public PagesService Pages { get; private set; }
        public PersonsService Persons { get; private set; }
        public SearchService Search { get; private set; }
        public SeasonsService Seasons { get; private set; }
        public VideosService Videos { get; private set; }
        public VideoPurchasesService VideoPurchases { get; private set; }
        public VideoRentalsService VideoRentals { get; private set; }
        public WatchlistService Watchlist { get; private set; }

        /// <summary>
        /// True when a tenant group is configured. GetTenantsAsync and GetTenantGroupAsync check
        /// the same condition before calling the tenant-group API.
        /// </summary>
        public bool CanSelectTenant
        {
            get
            {
                return this.Configuration.TenantGroupId != null;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores the injected dependencies first and then creates the sub-services. Because the
        /// dependency properties are already assigned at that point, they are set when a
        /// sub-service that was passed this instance reads them. No network or storage call happens
        /// during construction.
        /// </summary>
        public VodService(VodServiceOptions options, HttpClient httpClient, ConfigurationService configurationService, LocalizationService localizationService, IStorageService storageService)
        {
            this.Options = options;
            this.HttpClient = httpClient;
            this.Configuration = configurationService;
            this.Localization = localizationService;
            this.Storage = storageService;

            // Artworks, AgeRatings, Categories, Genres and Geography are created without a
            // reference back to this instance; every other sub-service is passed this.
            this.Artworks = new ArtworksService();
            this.AgeRatings = new AgeRatingsService();
            this.Authentication = new AuthenticationService(this);
            this.Categories = new CategoriesService();
            this.Collections = new CollectionsService(this);
            this.ContinueWatching = new ContinueWatchingService(this);
            this.Events = new EventsService(this);
            this.Genres = new GenresService();
            this.Geography = new GeographyService();
            this.Pages = new PagesService(this);
            this.Persons = new PersonsService(this);
            this.Search = new SearchService(this);
            this.Seasons = new SeasonsService(this);
            this.Series = new SeriesService(this);
            this.Suggestions = new SuggestionsService(this);
            this.VideoPurchases = new VideoPurchasesService(this);
            this.VideoRentals = new VideoRentalsService(this);
            this.Videos = new VideosService(this);
            this.Watchlist = new WatchlistService(this);
        }

        #endregion Constructors

        #region Static

        /// <summary>
        /// Maps the API content kind onto the service enum. Any value without a case, including an
        /// undefined numeric enum value from the JSON, throws a Validation ServiceException.
        /// GetTenantAsync calls this for each list entry, so a single unknown entry fails the whole
        /// tenant load.
        /// </summary>
        private ContentKind GetContentKind(Models.Tenant.Tenants.ContentKind contentKind)
        {
            switch (contentKind)
            {
                case Models.Tenant.Tenants.ContentKind.Movies:
                    return ContentKind.Movies;
                case Models.Tenant.Tenants.ContentKind.Series:
                    return ContentKind.Series;
            }

            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }

        /// <summary>
        /// Translates each API feature flag one to one, by name, into the service's Feature enum.
        /// As in GetContentKind, an unmatched value throws a Validation ServiceException.
        /// GetTenantAsync calls this outside its try block, so that exception reaches the caller as
        /// thrown and cachedTenant stays unset.
        /// </summary>
        private Feature GetFeature(Models.Tenant.Tenants.Feature feature)
        {
            switch (feature)
            {
                case Models.Tenant.Tenants.Feature.Cooperations:
                    return Feature.Cooperations;
                case Models.Tenant.Tenants.Feature.Coupons:
                    return Feature.Coupons;
                case Models.Tenant.Tenants.Feature.Newsletters:
                    return Feature.Newsletters;
                case Models.Tenant.Tenants.Feature.Profile:
                    return Feature.Profile;
                case Models.Tenant.Tenants.Feature.PublicContent:
                    return Feature.PublicContent;
                case Models.Tenant.Tenants.Feature.Purchases:
                    return Feature.Purchases;
                case Models.Tenant.Tenants.Feature.Registration:
                    return Feature.Registration;
                case Models.Tenant.Tenants.Feature.Rentals:
                    return Feature.Rentals;
                case Models.Tenant.Tenants.Feature.Subscriptions:
                    return Feature.Subscriptions;
                case Models.Tenant.Tenants.Feature.ChannelsAdvertisement:
                    return Feature.ChannelsAdvertisement;
                case Models.Tenant.Tenants.Feature.Suggestions:
                    return Feature.Suggestions;
                case Models.Tenant.Tenants.Feature.Watchlist:
                    return Feature.Watchlist;
                case Models.Tenant.Tenants.Feature.PasswordReset:
                    return Feature.PasswordReset;
                case Models.Tenant.Tenants.Feature.UserNameVerification:
                    return Feature.UserNameVerification;
                case Models.Tenant.Tenants.Feature.PlaybackProgress:
                    return Feature.PlaybackProgress;
                case Models.Tenant.Tenants.Feature.PublicTrailersAndBonusVideos:
                    return Feature.PublicTrailersAndBonusVideos;
            }

            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }

        /// <summary>
        /// Resolves the tenant ID in a fixed order: a configured TenantId wins first, then the
        /// value SelectTenantAsync saved under "TenantId". With neither, it throws a Validation
        /// ServiceException. Because configuration is checked first, SelectTenantAsync has no
        /// effect on the ID while Configuration.TenantId is set.
        /// </summary>
        internal async Task<string> GetTenantIdAsync()
        {
            if (this.Configuration.TenantId != null)
            {
                return this.Configuration.TenantId;
            }

            if (await this.Storage.HasValueAsync("TenantId") == true)
            {
                return await this.Storage.GetValueAsync<string>("TenantId");
            }

            throw new ServiceException(ServiceExceptionKind.Validation, "The tenant is not configured.");
        }

        internal async Task<Target> GetTargetAsync(string url)
        {
            if (url.StartsWith("/") == false)
            {
                return this.Options.ClientKind == ClientKind.MobileApp ? new UrlTarget { Url = url } : null;
            }

            var target = this.GetTarget(url);
            if (target != null)
            {
                return target;
            }

            if (this.Options.ClientKind == ClientKind.TelevisionApp)
            {
                return null;
            }

            // Only this fallback needs the tenant, so the tenant fetch, and any exception it
            // throws, happens only for unmatched rooted paths on clients other than television
            // apps.
            var tenant = await this.GetTenantAsync();
            return new UrlTarget { Url = "https://" + tenant.Domain + url };
        }

        /// <summary>
        /// Converts an API navigation target into the service's target by its runtime subtype,
        /// copying Id into IdOrUriId. A UrlTarget is resolved through the string overload above, so
        /// it can still become a typed target when its path matches a pattern. A null target or an
        /// unlisted subtype matches no case and returns null.
        /// </summary>
        internal async Task<Target> GetTargetAsync(Models.Tenant.Target target)
        {
            switch (target)
            {
                case Models.Tenant.PageTarget pageTarget:
                    return new PageTarget { IdOrUriId = pageTarget.Id };
                case Models.Tenant.CollectionTarget collectionTarget:
                    return new CollectionTarget { IdOrUriId = collectionTarget.Id };
                case Models.Tenant.PersonTarget personTarget:
                    return new PersonTarget { IdOrUriId = personTarget.Id };
                case Models.Tenant.SeasonTarget seasonTarget:
                    return new SeasonTarget { IdOrUriId = seasonTarget.Id };
                case Models.Tenant.SeriesTarget seriesTarget:
                    return new SeriesTarget { IdOrUriId = seriesTarget.Id };
                case Models.Tenant.MovieTarget movieTarget:
                    return new MovieTarget { IdOrUriId = movieTarget.Id };
                case Models.Tenant.EpisodeTarget episodeTarget:
                    return new EpisodeTarget { IdOrUriId = episodeTarget.Id };
                case Models.Tenant.UrlTarget urlTarget:
                    return await this.GetTargetAsync(urlTarget.Url);
            }

            return null;
        }
        #endregion Static

        #region Methods。tenant！

        /// <summary>
        /// Loads the current tenant once and maps it onto the service's Tenant. The request puts
        /// the tenant ID in the path and sends no Authorization header. On mobile apps a successful
        /// body is saved under two storage keys, and a network-type failure falls back to those
        /// copies. Unlike GetNavigationAsync, the filter here has no ServiceUnavailable case.
        /// </summary>
        public async Task<Tenant> GetTenantAsync()
        {
            // reuse cache
            if (this.cachedTenant != null)
            {
                // Returning the cached object skips the ID lookup, the network and storage, so a
                // changed Configuration.TenantId or CurrentLanguage has no effect until
                // SelectTenantAsync clears this field.
                return this.cachedTenant;
            }

            // get tenant ID
            var tenantId = await this.GetTenantIdAsync();

            // The bare path serves as a second cache key that does not depend on TenantApiUri. For
            // a tenant ID "t1" the keys are "Cache:" + TenantApiUri + "/t1" and "Cache:/t1".
            var path = "/" + tenantId;
            var uri = this.Configuration.TenantApiUri + path;

            HttpResponseMessage responseMessage = null;
            string responseString = null;

            try
            {
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));
                responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    // A non-success status becomes a ServiceException carrying the status code. It
                    // is thrown inside the try, so the catch clauses below decide how it is
                    // handled.
                    throw new ServiceException(responseMessage.StatusCode);
                }

                responseString = await responseMessage.Content.ReadAsStringAsync();

                // Only mobile apps persist the raw JSON. It is stored before any parsing, so a
                // body that later fails to deserialize or map is still cached.
                if (this.Options.ClientKind == ClientKind.MobileApp)
                {
                    // store in cache
                    await this.Storage.SetValueAsync<string>("Cache:" + uri, responseString);
                    await this.Storage.SetValueAsync<string>("Cache:" + path, responseString);
                }
            }
            catch (Exception exception) when (exception is TaskCanceledException || exception is HttpRequestException || exception.GetType().Name == "UnknownHostException" || exception.GetType().Name == "IOException")
            {
                // try using cache instead
                if (this.Options.ClientKind == ClientKind.MobileApp)
                {
                    // Reaches here on cancellation or timeout (TaskCanceledException), on
                    // HttpRequestException, or on any exception whose simple type name is
                    // UnknownHostException or IOException. Matching by name means a type with that
                    // name in any namespace qualifies, including System.IO.IOException, but
                    // subclasses with other names do not. The full-URI key is tried before the
                    // path-only key.
                    if (await this.Storage.HasValueAsync("Cache:" + uri) == true)
                    {
                        responseString = await this.Storage.GetValueAsync<string>("Cache:" + uri);
                    }
                    else if (await this.Storage.HasValueAsync("Cache:" + path) == true)
                    {
                        responseString = await this.Storage.GetValueAsync<string>("Cache:" + path);
                    }
                    else
                    {
                        // With no cached copy, the network exception is wrapped, so callers see a
                        // ServiceException whether or not a cache was tried.
                        throw new ServiceException(exception);
                    }
                }
                else
                {
                    throw new ServiceException(exception);
                }
            }
            catch (Exception exception)
            {
                // Every failure the filter above lets through is wrapped in a new
                // ServiceException, with no cache lookup.
                throw new ServiceException(exception);
            }

            // Deserialization and mapping run outside the try, so JSON or format exceptions from
            // here on reach the caller unwrapped and cachedTenant stays null.
            var tenant = JsonConvert.DeserializeObject<Models.Tenant.Tenants.Tenant>(responseString);

            // An absent, empty or whitespace-only highlight color falls back to the configured
            // default, which is then parsed with the same hex rules.
            var highlightColorHexa = tenant.HighlightColor;
            if (string.IsNullOrWhiteSpace(highlightColorHexa) == true)
            {
                highlightColorHexa = this.Configuration.DefaultHighlightColor;
            }

            // An empty provider name is replaced by the localized default text, so
            // AgeRecommendationProvider is taken from the localization lookup whenever the tenant
            // leaves it blank.
            var ageRecommendationProvider = tenant.AgeRecommendationProvider;
            if (string.IsNullOrWhiteSpace(ageRecommendationProvider) == true)
            {
                ageRecommendationProvider = this.Localization.Get("Services:Vod:AgeRecommendationProvider");
            }

            // Hex colors are read as a skipped first character followed by two hex digits per
            // channel, so "#1A2B3C" gives R = 0x1A = 26, G = 0x2B = 43 and B = 0x3C = 60.
            // Convert.ToInt32 with base 16 accepts either letter case. A string shorter than seven
            // characters makes Substring throw ArgumentOutOfRangeException. A logo becomes an
            // SvgImage only when its URI is present; with no logo object, the full-size flag is
            // false. Clients.Web must be present for Domain and ParentDomain.
            this.cachedTenant = new Tenant
            {
                Id = tenant.Id,
                Content = tenant.Content.Select(c => this.GetContentKind(c)).ToList(),
                HighlightColor = new Color
                {
                    R = Convert.ToInt32(highlightColorHexa.ToUpperInvariant().Substring(1, 2), 16),
                    G = Convert.ToInt32(highlightColorHexa.ToUpperInvariant().Substring(3, 2), 16),
                    B = Convert.ToInt32(highlightColorHexa.ToUpperInvariant().Substring(5, 2), 16)
                },
                PrimaryDarkLogo = tenant.PrimaryLogo?.DarkUri == null ? null : new SvgImage
                {
                    Uri = tenant.PrimaryLogo.DarkUri,
                },
                PrimaryLightLogo = tenant.PrimaryLogo?.LightUri == null ? null : new SvgImage
                {
                    Uri = tenant.PrimaryLogo.LightUri
                },
                IsPrimaryLogoFullSize = tenant.PrimaryLogo == null ? false : tenant.PrimaryLogo.IsFullSize,
                PrimaryLogoLeftExtensionColor = string.IsNullOrWhiteSpace(tenant.PrimaryLogo?.LeftExtensionColor) == true ? null : new Color
                {
                    R = Convert.ToInt32(tenant.PrimaryLogo.LeftExtensionColor.ToUpperInvariant().Substring(1, 2), 16),
                    G = Convert.ToInt32(tenant.PrimaryLogo.LeftExtensionColor.ToUpperInvariant().Substring(3, 2), 16),
                    B = Convert.ToInt32(tenant.PrimaryLogo.LeftExtensionColor.ToUpperInvariant().Substring(5, 2), 16),
                },
                SecondaryDarkLogo = tenant.SecondaryLogo?.DarkUri == null ? null : new SvgImage
                {
                    Uri = tenant.SecondaryLogo.DarkUri,
                },
                SecondaryLightLogo = tenant.SecondaryLogo?.LightUri == null ? null : new SvgImage
                {
                    Uri = tenant.SecondaryLogo.LightUri
                },
                IsSecondaryLogoFullSize = tenant.SecondaryLogo == null ? false : tenant.SecondaryLogo.IsFullSize,
                SecondaryLogoLeftExtensionColor = string.IsNullOrWhiteSpace(tenant.SecondaryLogo?.LeftExtensionColor) == true ? null : new Color
                {
                    R = Convert.ToInt32(tenant.SecondaryLogo.LeftExtensionColor.ToUpperInvariant().Substring(1, 2), 16),
                    G = Convert.ToInt32(tenant.SecondaryLogo.LeftExtensionColor.ToUpperInvariant().Substring(3, 2), 16),
                    B = Convert.ToInt32(tenant.SecondaryLogo.LeftExtensionColor.ToUpperInvariant().Substring(5, 2), 16),
                },
                PrimaryDisplayName = tenant.PrimaryDisplayName,
                SecondaryDisplayName = tenant.SecondaryDisplayName,
                LandingPageId = tenant.LandingPageId,
                AgeRecommendationProvider = ageRecommendationProvider,
                Features = tenant.Features.Select(f => this.GetFeature(f)).ToList(),
                Domain = tenant.Clients.Web.Domain,
                ParentDomain = tenant.Clients.Web.ParentDomain,
            };

            // Callers receive the cached instance itself, the same object that later calls return
            // until the cache is cleared.
            return this.cachedTenant;
        }

        /// <summary>
        /// Returns the tenants of the configured tenant group, optionally filtered by a search
        /// string. The list is fetched once and reused afterwards. Any failure during that fetch,
        /// including a non-success status, is wrapped in a ServiceException and leaves the cache
        /// null, so the next call tries again.
        /// </summary>
        public async Task<IEnumerable<Tenant>> GetTenantsAsync(string search)
        {
            if (this.Configuration.TenantGroupId == null)
            {
                throw new ServiceException(ServiceExceptionKind.Validation, "The tenant group is not configured.");
            }

            // reuse cache
            if (this.cachedTenants == null)
            {
                try
                {
                    // The list comes from the group's "/sign-in" endpoint on the tenant-group API,
                    // requested with Accept-Language and no Authorization header.
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantGroupApiUri + "/" + this.Configuration.TenantGroupId + "/sign-in");
                    requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));
                    var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                    if (responseMessage.IsSuccessStatusCode == false)
                    {
                        throw new ServiceException(responseMessage.StatusCode);
                    }

                    var responseJson = await responseMessage.Content.ReadAsStringAsync();
                    // The sign-in response is a wrapper whose Tenants list is projected into
                    // Tenant objects holding only ID, display category, name, logos and web
                    // domain; every other Tenant field stays unset.
                    var signIn = JsonConvert.DeserializeObject<Models.TenantGroup.TenantGroups.SignIn>(responseJson);

                    // The projection is deferred, so mapping errors, such as a tenant whose
                    // Clients.Web is missing, surface when the result is enumerated rather than
                    // inside this try.
                    this.cachedTenants = signIn.Tenants.Select(t => new Tenant
                    {
                        Id = t.Id,
                        DisplayCategory = t.DisplayCategory,
                        PrimaryDisplayName = t.DisplayName,
                        PrimaryDarkLogo = t.Logo?.DarkUri == null ? null : new SvgImage { Uri = t.Logo.DarkUri },
                        PrimaryLightLogo = t.Logo?.LightUri == null ? null : new SvgImage { Uri = t.Logo.LightUri },
                        Domain = t.Clients.Web.Domain
                    });
                }
                catch (Exception exception)
                {
                    throw new ServiceException(exception);
                }
            }

            // A null, empty or whitespace-only search returns the whole cached sequence.
            if (string.IsNullOrWhiteSpace(search) == true)
            {
                return this.cachedTenants;
            }

            // Terms are upper-cased and split on spaces only, dropping empty pieces, so the search
            // "news  sport" gives the terms NEWS and SPORT.
            var searchTerms = search.ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (searchTerms.Any() == false)
            {
                return this.cachedTenants;
            }

            // A tenant matches when any single term occurs in its upper-cased display name or
            // display category, so with NEWS and SPORT a tenant named "Daily News" matches through
            // NEWS alone. A null name or category is skipped rather than compared, and the
            // filtered result is materialized into a list.
            return this.cachedTenants.Where(t => (t.PrimaryDisplayName != null && searchTerms.Any(s => t.PrimaryDisplayName.ToUpperInvariant().Contains(s))) || (t.DisplayCategory != null && searchTerms.Any(s => t.DisplayCategory.ToUpperInvariant().Contains(s)))).ToList();
        }

        /// <summary>
        /// Loads the configured tenant group once and maps it with the same default-color rule and
        /// hex parsing as GetTenantAsync. Here the parsing runs inside the try, so a malformed
        /// color or body is wrapped in a ServiceException. The cache is written only after mapping
        /// succeeds, and this request has no storage fallback.
        /// </summary>
        public async Task<TenantGroup> GetTenantGroupAsync()
        {
            if (this.Configuration.TenantGroupId == null)
            {
                throw new ServiceException(ServiceExceptionKind.Validation, "The tenant group is not configured.");
            }

            // reuse cache
            if (this.cachedTenantGroup != null)
            {
                return this.cachedTenantGroup;
            }

            try
            {
                // Like the sign-in request, this group request carries Accept-Language but no
                // Authorization header.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantGroupApiUri + "/" + this.Configuration.TenantGroupId);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var tenantGroup = JsonConvert.DeserializeObject<Models.TenantGroup.TenantGroups.TenantGroup>(responseJson);

                var highlightColorHexa = tenantGroup.HighlightColor;
                if (string.IsNullOrWhiteSpace(highlightColorHexa) == true)
                {
                    highlightColorHexa = this.Configuration.DefaultHighlightColor;
                }

                this.cachedTenantGroup = new TenantGroup
                {
                    Id = tenantGroup.Id,
                    DisplayName = tenantGroup.DisplayName,
                    HighlightColor = new Color
                    {
                        R = Convert.ToInt32(highlightColorHexa.ToUpperInvariant().Substring(1, 2), 16),
                        G = Convert.ToInt32(highlightColorHexa.ToUpperInvariant().Substring(3, 2), 16),
                        B = Convert.ToInt32(highlightColorHexa.ToUpperInvariant().Substring(5, 2), 16)
                    },
                    DarkLogo = tenantGroup.Logo?.DarkUri == null ? null : new SvgImage
                    {
                        Uri = tenantGroup.Logo.DarkUri,
                    },
                    LightLogo = tenantGroup.Logo?.LightUri == null ? null : new SvgImage
                    {
                        Uri = tenantGroup.Logo.LightUri
                    },
                    IsLogoFullSize = tenantGroup.Logo == null ? false : tenantGroup.Logo.IsFullSize,
                    LogoLeftExtensionColor = string.IsNullOrWhiteSpace(tenantGroup.Logo?.LeftExtensionColor) == true ? null : new Color
                    {
                        R = Convert.ToInt32(tenantGroup.Logo.LeftExtensionColor.ToUpperInvariant().Substring(1, 2), 16),
                        G = Convert.ToInt32(tenantGroup.Logo.LeftExtensionColor.ToUpperInvariant().Substring(3, 2), 16),
                        B = Convert.ToInt32(tenantGroup.Logo.LeftExtensionColor.ToUpperInvariant().Substring(5, 2), 16),
                    },
                };

                return this.cachedTenantGroup;
            }
            catch (Exception exception)
            {
                // Wraps transport, JSON and color-parsing failures, as well as the status-code
                // exception thrown above.
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Changes the tenant used by later calls without fetching anything. The in-memory tenant
        /// is dropped first so the next GetTenantAsync fetches again. A non-null ID is persisted
        /// under "TenantId"; null removes it, after which GetTenantIdAsync throws unless
        /// Configuration.TenantId is set. The tenant-list and tenant-group caches are left as they
        /// are.
        /// </summary>
        public async Task SelectTenantAsync(string tenantId)
        {
            this.cachedTenant = null;

            if (tenantId != null)
            {
                await this.Storage.SetValueAsync<string>("TenantId", tenantId);
            }
            else
            {
                await this.Storage.ClearValueAsync("TenantId");
            }
        }
    #endregion Methods。tenant

        #region Methods
        /// <summary>
        /// Fetches the navigation menus of the current tenant for the client kind in Options and
        /// maps them with resolved targets. The tenant is loaded first because its ID builds the
        /// path and its highlight color is the default for primary items. On mobile apps it uses
        /// the same two-key storage cache as GetTenantAsync.
        /// </summary>
        public async Task<Navigation> GetNavigationAsync()
        {
            var tenant = await this.GetTenantAsync();

            var path = "/" + tenant.Id + "/navigation";
            var uri = this.Configuration.TenantApiUri + path;

            HttpResponseMessage responseMessage = null;
            string responseString = null;

            try
            {
                // The token is fetched inside the try, so a network-type failure while getting it
                // can also fall back to the cached navigation on mobile apps.
                var accessToken = await this.Authentication.GetAccessTokenAsync();
                // The client kind is formatted by its enum name, giving for example
                // "?clientKind=MobileApp". The cache keys built above leave this query out, so
                // they depend only on the base URI and the tenant ID.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{uri}?clientKind={this.Options.ClientKind}");
                // The Authorization scheme is whatever token type is stored under "TokenType", and
                // the parameter is the access token.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));
                responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                responseString = await responseMessage.Content.ReadAsStringAsync();

                if (this.Options.ClientKind == ClientKind.MobileApp)
                {
                    // store in cache
                    await this.Storage.SetValueAsync<string>("Cache:" + uri, responseString);
                    await this.Storage.SetValueAsync<string>("Cache:" + path, responseString);
                }
            }
            catch (Exception exception) when (exception is ServiceException applicationException && applicationException.Kind == ServiceExceptionKind.ServiceUnavailable || exception is TaskCanceledException || exception is HttpRequestException || exception.GetType().Name == "UnknownHostException" || exception.GetType().Name == "IOException")
            {
                // try using cache instead
                if (this.Options.ClientKind == ClientKind.MobileApp)
                {
                    // This filter adds a ServiceException of kind ServiceUnavailable to the
                    // network cases that GetTenantAsync handles. By operator precedence, the type
                    // test and the kind test bind together before the ORs. The lookup order and
                    // the rethrow rules match GetTenantAsync.
                    if (await this.Storage.HasValueAsync("Cache:" + uri) == true)
                    {
                        responseString = await this.Storage.GetValueAsync<string>("Cache:" + uri);
                    }
                    else if (await this.Storage.HasValueAsync("Cache:" + path) == true)
                    {
                        responseString = await this.Storage.GetValueAsync<string>("Cache:" + path);
                    }
                    else
                    {
                        throw new ServiceException(exception);
                    }
                }
                else
                {
                    throw new ServiceException(exception);
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }

            // As in GetTenantAsync, deserialization and mapping run outside the try, so their
            // exceptions reach the caller unwrapped.
            var navigation = JsonConvert.DeserializeObject<Models.Tenant.Tenants.Navigation>(responseString);

            var primaryNavigationItems = new List<PrimaryNavigationItem>();
            // Items are mapped one at a time, and each target is awaited in turn, so the output
            // keeps the server's order. An item without its own highlight color takes the tenant's
            // Color object itself.
            foreach (var primaryNavigationItem in navigation.Primary)
            {
                primaryNavigationItems.Add(new PrimaryNavigationItem
                {
                    HighlightColor = string.IsNullOrWhiteSpace(primaryNavigationItem.HighlightColor) == true ? tenant.HighlightColor : new Color
                    {
                        R = Convert.ToInt32(primaryNavigationItem.HighlightColor.ToUpperInvariant().Substring(1, 2), 16),
                        G = Convert.ToInt32(primaryNavigationItem.HighlightColor.ToUpperInvariant().Substring(3, 2), 16),
                        B = Convert.ToInt32(primaryNavigationItem.HighlightColor.ToUpperInvariant().Substring(5, 2), 16)
                    },
                    Title = primaryNavigationItem.Title,
                    Target = await this.GetTargetAsync(primaryNavigationItem.Target)
                });

            }

            // Secondary items carry only a title and a resolved target. A target that resolves to
            // null, such as an external link on a television app, still yields an item, with a
            // null Target.
            var secondaryNavigationItems = new List<SecondaryNavigationItem>();
            foreach (var secondaryNavigationItem in navigation.Secondary)
            {
                secondaryNavigationItems.Add(new SecondaryNavigationItem
                {
                    Title = secondaryNavigationItem.Title,
                    Target = await this.GetTargetAsync(secondaryNavigationItem.Target)
                });
            }

            // Navigation is not kept in memory, so every call goes back to the network or, when
            // offline on mobile, to storage.
            return new Navigation
            {
                Primary = primaryNavigationItems,
                Secondary = secondaryNavigationItems
            };
        }

        /// <summary>
        /// Fetches contact information for the current tenant. The following request methods share
        /// its shape: load the tenant for its ID, get an access token, build a request with
        /// Authorization and Accept-Language, then send it inside a try that wraps every failure in
        /// a ServiceException. The token and "TokenType" are read before the try, so failures there
        /// reach the caller unwrapped.
        /// </summary>
        public async Task<Contact> GetContactAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/contact");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var contact = JsonConvert.DeserializeObject<Models.Tenant.Tenants.Contact>(responseJson);

                // CanSendToTenantGroup is true exactly when the response includes a tenant group
                // object, whose display name is passed along with it.
                return new Contact
                {
                    Information = contact.Information,
                    CanSendToTenantGroup = contact.TenantGroup == null ? false : true,
                    TenantGroupDisplayName = contact.TenantGroup?.DisplayName,
                };
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Posts the form as UTF-8 JSON built from a new API model whose fields are copied from
        /// contactForm. Success returns nothing; a non-success status or a transport failure
        /// becomes a ServiceException.
        /// </summary>
        public async Task SubmitContactFormAsync(ContactForm contactForm)
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, this.Configuration.TenantApiUri + "/" + tenant.Id + "/contact")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Tenants.ContactForm
                {
                    Name = contactForm.Name,
                    EmailAddress = contactForm.EmailAddress,
                    Message = contactForm.Message,
                    SendToTenantGroup = contactForm.SendToTenantGroup
                }), Encoding.UTF8, "application/json")
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Returns FAQ categories with their questions, each mapped into new lists. A category
        /// whose Questions list is null makes the inner Select throw, and that exception is wrapped
        /// like any other failure.
        /// </summary>
        public async Task<IEnumerable<FrequentlyAskedQuestionCategory>> GetFrequentlyAskedQuestionsAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/frequently-asked-questions");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var categories = JsonConvert.DeserializeObject<List<Models.Tenant.Tenants.FrequentlyAskedQuestionCategory>>(responseJson);

                return categories.Select(c => new FrequentlyAskedQuestionCategory
                {
                    Title = c.Title,
                    Questions = c.Questions.Select(q => new FrequentlyAskedQuestion
                    {
                        Question = q.Question,
                        Answer = q.Answer
                    }).ToList()
                }).ToList();
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// About-us content arrives as an object whose Paragraphs list is mapped. The
        /// privacy-policy and terms-of-use endpoints return a bare list instead.
        /// </summary>
        public async Task<IEnumerable<Paragraph>> GetAboutUsAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/about-us");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var aboutUs = JsonConvert.DeserializeObject<Models.Tenant.Tenants.AboutUs>(responseJson);

                return aboutUs.Paragraphs.Select(p => new Paragraph
                {
                    Heading = p.Heading,
                    Content = p.Content
                }).ToList();
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Each cooperation's dark and light logo URI lists become SvgImage lists, one image per
        /// URI in the same order. A null URI list makes the mapping throw inside the try.
        /// </summary>
        public async Task<IEnumerable<Cooperation>> GetCooperationsAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/cooperations");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var cooperations = JsonConvert.DeserializeObject<List<Models.Tenant.Tenants.Cooperation>>(responseJson);

                return cooperations.Select(c => new Cooperation
                {
                    Title = c.Title,
                    Content = c.Content,
                    DarkLogos = c.DarkLogoUris.Select(l => new SvgImage { Uri = l }).ToList(),
                    LightLogos = c.LightLogoUris.Select(l => new SvgImage { Uri = l }).ToList()
                }).ToList();
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Lists the tenant's newsletters. The Id of each one is the value
        /// SubscribeToNewsletterAsync and UnsubscribeFromNewsletterAsync put into their paths.
        /// </summary>
        public async Task<IEnumerable<Newsletter>> GetNewslettersAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/newsletters");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var newsletters = JsonConvert.DeserializeObject<List<Models.Tenant.Tenants.Newsletter>>(responseJson);

                return newsletters.Select(n => new Newsletter
                {
                    Id = n.Id,
                    Title = n.Title,
                    Description = n.Description,
                    Disclaimer = n.Disclaimer
                }).ToList();
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Posts the email address to the newsletter's subscribe endpoint. Only status 200 counts
        /// as Success; every other status, including other 2xx codes such as 204, is reported as
        /// EmailAddressNotAccepted rather than thrown. Only failures while sending become a
        /// ServiceException. The id is appended to the path as given.
        /// </summary>
        public async Task<NewsletterActionResult> SubscribeToNewsletterAsync(string id, NewsletterAction newsletterAction)
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, this.Configuration.TenantApiUri + "/" + tenant.Id + "/newsletters/" + id + "/subscribe")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Tenants.NewsletterAction
                {
                    EmailAddress = newsletterAction.EmailAddress
                }), Encoding.UTF8, "application/json")
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                return (await this.HttpClient.SendAsync(requestMessage)).StatusCode == System.Net.HttpStatusCode.OK ? NewsletterActionResult.Success : NewsletterActionResult.EmailAddressNotAccepted;
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Same request shape and result rule as the subscribe call, against the unsubscribe
        /// endpoint: status 200 gives Success, and any other status gives EmailAddressNotAccepted.
        /// </summary>
        public async Task<NewsletterActionResult> UnsubscribeFromNewsletterAsync(string id, NewsletterAction newsletterAction)
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, this.Configuration.TenantApiUri + "/" + tenant.Id + "/newsletters/" + id + "/unsubscribe")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Tenants.NewsletterAction
                {
                    EmailAddress = newsletterAction.EmailAddress
                }), Encoding.UTF8, "application/json")
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                return (await this.HttpClient.SendAsync(requestMessage)).StatusCode == System.Net.HttpStatusCode.OK ? NewsletterActionResult.Success : NewsletterActionResult.EmailAddressNotAccepted;
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Privacy-policy paragraphs arrive as a bare JSON list and are copied into new Paragraph
        /// objects with heading and content.
        /// </summary>
        public async Task<IEnumerable<Paragraph>> GetPrivacyPolicyAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/privacy-policy");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var paragraphs = JsonConvert.DeserializeObject<List<Models.Tenant.Tenants.Paragraph>>(responseJson);

                return paragraphs.Select(p => new Paragraph
                {
                    Heading = p.Heading,
                    Content = p.Content
                }).ToList();
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Same mapping as GetPrivacyPolicyAsync, against the terms-of-use endpoint.
        /// </summary>
        public async Task<IEnumerable<Paragraph>> GetTermsOfUseAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/terms-of-use");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var paragraphs = JsonConvert.DeserializeObject<List<Models.Tenant.Tenants.Paragraph>>(responseJson);

                return paragraphs.Select(p => new Paragraph
                {
                    Heading = p.Heading,
                    Content = p.Content
                }).ToList();
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Builds the imprint, joining the postal fields into one multi-line Address and copying
        /// the contact and legal fields unchanged.
        /// </summary>
        public async Task<Imprint> GetImprintAsync()
        {
            // get tenant
            var tenant = await this.GetTenantAsync();

            // create request
            var accessToken = await this.Authentication.GetAccessTokenAsync();
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.Configuration.TenantApiUri + "/" + tenant.Id + "/imprint");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                // get response
                var responseMessage = await this.HttpClient.SendAsync(requestMessage);

                if (responseMessage.IsSuccessStatusCode == false)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                var imprint = JsonConvert.DeserializeObject<Models.Tenant.Tenants.Imprint>(responseJson);

                // Address joins name, street line, postal line and country with "\n". For Name
                // "A", Street "B", StreetNumber "1", ZipCode "2", City "C" and Country "D" it
                // reads "A\nB 1\n2 C\nD". A null part concatenates as an empty string and leaves
                // its separators in place.
                return new Imprint
                {
                    Address = imprint.Name + "\n" + imprint.Street + " " + imprint.StreetNumber + "\n" + imprint.ZipCode + " " + imprint.City + "\n" + imprint.Country,
                    EmailAddress = imprint.EmailAddress,
                    Website = imprint.Website,
                    AdditionalInformation = imprint.AdditionalInformation,
                    SupportEmailAddresses = imprint.SupportEmailAddresses,
                    EditorEmailAddress = imprint.EditorEmailAddress,
                    LicensingEmailAddress = imprint.LicensingEmailAddress,
                    PressEmailAddress = imprint.PressEmailAddress,
                    LegalInformation = imprint.LegalInformation,
                    Disclaimer = imprint.Disclaimer,
                    TmdbAttribution = imprint.TmdbAttribution
                };
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        #endregion Methods

        #region Methods

        /// <summary>
        /// Maps a path to a typed target with regular expressions tested in a fixed order; the
        /// first match wins, and null means no pattern applied. The patterns are not anchored at
        /// the start, so they can match anywhere in the string. The greedy group takes everything
        /// after the segment, so "/movies/abc?x=1" yields IdOrUriId "abc?x=1".
        /// </summary>
        public Target GetTarget(String url)
        {
            // This case must run before the general pages pattern, and it is anchored at the end.
            // "/pages/home" gives a PageTarget with a null IdOrUriId, while "/pages/home/" falls
            // through and yields "home/".
            var match = Regex.Match(url, @"/pages/home$");
            if (match.Success == true)
            {
                return new PageTarget { IdOrUriId = null };
            }

            // Pages are tested before the other kinds, so any string containing "/pages/" followed
            // by text becomes a PageTarget, even when an earlier segment names another kind.
            match = Regex.Match(url, @"/pages/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new PageTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            match = Regex.Match(url, @"/collections/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new CollectionTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            match = Regex.Match(url, @"/persons/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new PersonTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            // Seasons are tested before series, so "/series/x/seasons/y" becomes a SeasonTarget
            // with "y". Reordering these checks changes which target such nested paths produce.
            match = Regex.Match(url, @"/seasons/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new SeasonTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            match = Regex.Match(url, @"/series/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new SeriesTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            match = Regex.Match(url, @"/movies/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new MovieTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            match = Regex.Match(url, @"/episodes/(?<IdOrUriId>.+)");
            if (match.Success == true && match.Groups["IdOrUriId"] != null)
            {
                return new EpisodeTarget { IdOrUriId = match.Groups["IdOrUriId"].Value };
            }

            // Reached when no segment pattern matches. GetTargetAsync then falls back to an
            // absolute URL or to null, depending on the client kind.
            return null;
        }

        #endregion Methods
    }
}
