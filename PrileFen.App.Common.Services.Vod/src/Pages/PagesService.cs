/*
 * Turns page definitions from the tenant API into client page models whose rows load lazily, and
 * runs the follow-up "show all" and filter searches those rows lead to. GetPageAsync fetches a
 * page and maps each API part to a client part. Parts that need more data get a loading action,
 * run by an ActionBlock of their own. A LazyList of parts shows only the prefix up to the first
 * part still waiting, and it grows as the loaders finish. Search rows build query strings and,
 * where filtering applies, a FilterProvider whose ContentFilter feeds FilterAsync, while show-all
 * rows and genre parts give a ContentDescription for GetContentAsync. Every request sends the
 * stored token type with a fresh access token and the current language in lowercase, and reads its
 * JSON body with Newtonsoft.Json.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Pages;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Search;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using SortDirection = PrileFen.App.Common.Services.Vod.Models.Tenant.Search.SortDirection;

namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Keeps no state of its own beyond the VodService it is given. Each call fetches the tenant
    /// and an access token again, and each page, content or filter result carries its own loaders
    /// and lists. The internal constructor means only code in the same assembly can create
    /// instances.
    /// </summary>
    public class PagesService
    {
        /// <summary>
        /// Supplies everything this class reaches outside itself: HttpClient, Authentication,
        /// Storage, Configuration, Options, the tenant lookup, target resolution, and the item
        /// factories of the genre, search, watchlist, continue-watching, category and geography
        /// services.
        /// </summary>
        private readonly VodService vodService;

        /// <summary>
        /// Stores the owning service, which is the only state this class keeps.
        /// </summary>
        internal PagesService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Maps the three API heading levels onto the client sizes, largest first: H1 to Large, H2
        /// to Medium and H3 to Small. Only heading parts call it.
        /// </summary>
        private HeadingSize GetHeadingSize(Services.Vod.Models.Tenant.Pages.HeadingSize headingSize)
        {
            switch (headingSize)
            {
                case Services.Vod.Models.Tenant.Pages.HeadingSize.H1:
                    return HeadingSize.Large;
                case Services.Vod.Models.Tenant.Pages.HeadingSize.H2:
                    return HeadingSize.Medium;
                case Services.Vod.Models.Tenant.Pages.HeadingSize.H3:
                    return HeadingSize.Small;
            }
            // An unknown heading size fails the whole page. GetPageAsync wraps this error in its
            // catch.
            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }

        /// <summary>
        /// Maps each API alignment to the client value of the same name, for example Center to
        /// Center. Heading parts, info boxes and banners all pass their horizontal alignment
        /// through here, so an unknown value in any of them throws the Validation error below and
        /// stops the page.
        /// </summary>
        private HorizontalTextAlignment GetHorizontalTextAlignment(Services.Vod.Models.Tenant.Pages.HorizontalTextAlignment horizontalTextAlignment)
        {
            switch (horizontalTextAlignment)
            {
                case Services.Vod.Models.Tenant.Pages.HorizontalTextAlignment.Left:
                    return HorizontalTextAlignment.Left;
                case Services.Vod.Models.Tenant.Pages.HorizontalTextAlignment.Center:
                    return HorizontalTextAlignment.Center;
                case Services.Vod.Models.Tenant.Pages.HorizontalTextAlignment.Right:
                    return HorizontalTextAlignment.Right;
            }
            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }

        /// <summary>
        /// Maps Top, Center and Bottom one to one. Only banner parts call it, and only when the
        /// banner sets a vertical alignment, so an absent value never reaches the throw below.
        /// </summary>
        private VerticalTextAlignment GetVerticalTextAlignment(Services.Vod.Models.Tenant.Pages.VerticalTextAlignment verticalTextAlignment)
        {
            switch (verticalTextAlignment)
            {
                case Services.Vod.Models.Tenant.Pages.VerticalTextAlignment.Top:
                    return VerticalTextAlignment.Top;
                case Services.Vod.Models.Tenant.Pages.VerticalTextAlignment.Center:
                    return VerticalTextAlignment.Center;
                case Services.Vod.Models.Tenant.Pages.VerticalTextAlignment.Bottom:
                    return VerticalTextAlignment.Bottom;
            }
            throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
        }

        /// <summary>
        /// Loads one page by id or URI id and returns a client Page whose Parts list is lazy.
        /// Heading, info box, banner, video and genre parts are built during this call, and any
        /// exception while building them fails the call. Watchlist, continue-watching and
        /// open-ended search parts get loaders that run later, on first access. Those loaders may
        /// drop their part, and their failures never reach the caller of this method.
        /// </summary>
        public async Task<Page> GetPageAsync(string idOrUriId)
        {
            // The tenant and token are fetched outside the try, so a failure to get either one
            // escapes without the ServiceException wrapping of the catch below. The tenant
            // supplies the id in every URL, the feature list and the fallback highlight color.
            var tenant = await this.vodService.GetTenantAsync();
            // This token serves only the page request. Every loader and reload fetches its own
            // when it runs, because those can run long after this method returns.
            var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();
            try
            {
                // The offset is sent in whole minutes east of UTC. For example, UTC+2 gives 120
                // and UTC-5 gives -300.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/pages/{idOrUriId}?clientKind={this.vodService.Options.ClientKind}&timezoneOffset={(int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes}");
                // The scheme is the stored "TokenType" value and the credential is the access
                // token. Every request in this class builds its Authorization header the same way.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                // Every request in this class also sends the configured current language,
                // lowercased, as Accept-Language.
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);
                // For a failed status no body is read. The status code alone goes into the
                // exception.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var jsonString = await responseMessage.Content.ReadAsStringAsync();
                // This is the API model of a page. The client Page that this method returns has
                // the same short name and is told apart only by its namespace.
                var page = JsonConvert.DeserializeObject<Services.Vod.Models.Tenant.Pages.Page>(jsonString);

                // Holds the parsed page color or the tenant color. Info boxes read it for their
                // placeholders, and the returned Page carries it as is.
                Color highlightColor;
                // A color is expected in the form #RRGGBB, with the hex pairs at positions 1, 3
                // and 5. For example, #1A2B3C gives R 26, G 43, B 60.
                if (!string.IsNullOrWhiteSpace(page.HighlightColor))
                {
                    // Convert.ToInt32 with base 16 accepts either letter case, so the upper-casing
                    // leaves the numbers unchanged. A value shorter than seven characters makes
                    // Substring throw, and the catch below turns that into a failed page.
                    highlightColor = new Color
                    {
                        R = Convert.ToInt32(page.HighlightColor.ToUpperInvariant().Substring(1, 2), 16),
                        G = Convert.ToInt32(page.HighlightColor.ToUpperInvariant().Substring(3, 2), 16),
                        B = Convert.ToInt32(page.HighlightColor.ToUpperInvariant().Substring(5, 2), 16),
                    };
                }
                else
                {
                    // Without a page color, the tenant's color is used. It may be null, which the
                    // info box handling below allows for.
                    highlightColor = tenant.HighlightColor;
                }

                // Holds every built part in page order. Loaders remove the parts whose action
                // returns false, so this list can get shorter after the method has returned.
                var allPageParts = new List<Services.Vod.Pages.PagePart>();
                // Runs alongside allPageParts, with one entry per part at the same index. A
                // non-null entry means the part at that index still has to load, and each loader
                // sets its own entry to null when it is done.
                var allLoadingActionBlocks = new List<ActionBlock<bool>>();
                // Declared here so that the loader closures can capture it. It gets its value only
                // after the loop, once the first visible prefix is known.
                LazyList<Services.Vod.Pages.PagePart> results = null;
                // Parts keep the order of the API response. A part of an unknown kind is skipped
                // without affecting the parts around it.
                foreach (var originalPagePart in page.Parts)
                {
                    // Each branch below fills in these two. A branch that sets no loadingAction
                    // produces a part that is complete as soon as it is built.
                    var resultPagePart = default(Services.Vod.Pages.PagePart);
                    var loadingAction = default(Func<Task<bool>>);

                    // Heading parts are mapped synchronously and need no loader. An unknown size
                    // or alignment throws and fails the whole page.
                    if (originalPagePart is Services.Vod.Models.Tenant.Pages.HeadingPagePart heading)
                    {
                        resultPagePart = new Services.Vod.Pages.HeadingPagePart
                        {
                            Heading = heading.Heading,
                            HeadingSize = GetHeadingSize(heading.HeadingSize),
                            HeadingTextAlignment = GetHorizontalTextAlignment(heading.HeadingTextAlignment),
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.InfoBoxPagePart infoBox)
                    {
                        // The markup is rewritten before it is stored. Null content stays null and
                        // skips every replacement.
                        var content = infoBox.Content;
                        if (content != null)
                        {
                            if (highlightColor != null)
                            {
                                // Info box markup marks highlighted text with a placeholder. It
                                // becomes the concrete RGB color, for example color:
                                // rgb(26,43,60).
                                content = content.Replace("color: #highlight", string.Format("color: rgb({0},{1},{2})", highlightColor.R, highlightColor.G, highlightColor.B));
                            }
                            else
                            {
                                // Without any highlight color, marked text takes the surrounding
                                // color.
                                content = content.Replace("color: #highlight", "color: inherit");
                            }

                            // Muted text is shown by lowered opacity instead of a color, so it
                            // works on light and dark backgrounds alike.
                            content = content.Replace("color: #mute", "opacity: 0.7");
                        }

                        // Each logo becomes an SvgImage only when its URI is present. The
                        // call-to-action target is resolved while the page is built, and its title
                        // is kept only when a target exists, so a title never appears without a
                        // target.
                        resultPagePart = new Services.Vod.Pages.InfoBoxPagePart
                        {
                            Content = content,
                            DarkLogo = infoBox.DarkLogoUri == null ? null : new SvgImage
                            {
                                Uri = infoBox.DarkLogoUri,
                            },
                            LightLogo = infoBox.LightLogoUri == null ? null : new SvgImage
                            {
                                Uri = infoBox.LightLogoUri,
                            },
                            CallToActionTarget = infoBox.CallToActionTarget == null ? null : await this.vodService.GetTargetAsync(infoBox.CallToActionTarget),
                            CallToActionTitle = infoBox.CallToActionTarget == null ? null : infoBox.CallToActionTitle,
                            Alignment = GetHorizontalTextAlignment(infoBox.Alignment),
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.BannerPagePart banner)
                    {
                        // The ratio is width over height. Heights below use the inverse, so for 16
                        // by 9 the 720 entry gets height 720 and the 2160 entry gets 2304.
                        var largeBannerImageAspectRatio = banner.LargeImageUri.AspectRatio.X / banner.LargeImageUri.AspectRatio.Y;

                        // The optional overlay belongs to the image object itself. Wherever the
                        // medium or small slot reuses this object, the large overlay comes along
                        // with it.
                        var largeBannerImage = new JpegImage
                        {
                            Uris = new List<ImageUri> {
                                new ImageUri {
                                    // The widths 1280, 1920 and 4096 label the three resolution
                                    // variants so a client can pick the smallest sufficient one.
                                    Uri = banner.LargeImageUri.Resolution720,
                                    Width = 1280,
                                    Height = (int)(1280d * (banner.LargeImageUri.AspectRatio.Y / banner.LargeImageUri.AspectRatio.X)),
                                },
                                new ImageUri {
                                    Uri = banner.LargeImageUri.Resolution1080,
                                    Width = 1920,
                                    Height = (int)(1920d * (banner.LargeImageUri.AspectRatio.Y / banner.LargeImageUri.AspectRatio.X)),
                                },
                                new ImageUri {
                                    Uri = banner.LargeImageUri.Resolution2160,
                                    Width = 4096,
                                    Height = (int)(4096d * (banner.LargeImageUri.AspectRatio.Y / banner.LargeImageUri.AspectRatio.X)),
                                },
                            },
                            OverlayImage = banner.LargeOverlayUri == null ? null : new SvgImage
                            {
                                Uri = banner.LargeOverlayUri,
                            },
                        };

                        // Medium and small banners fall back to the large image and its ratio when
                        // the page gives none of their own.
                        var mediumBannerImageAspectRatio = largeBannerImageAspectRatio;
                        // Without a medium image, the medium slot shares this same JpegImage
                        // object with the large slot, overlay included. It does not get a copy.
                        var mediumBannerImage = largeBannerImage;
                        // A medium image replaces both the image and its ratio. It takes its own
                        // overlay, and the large overlay does not carry over to it.
                        if (banner.MediumImageUri != null)
                        {
                            // The medium ratio is computed from the medium image's own ratio, so
                            // the medium slot can have a different shape from the large one.
                            mediumBannerImageAspectRatio = banner.MediumImageUri.AspectRatio.X / banner.MediumImageUri.AspectRatio.Y;
                            mediumBannerImage = new JpegImage
                            {
                                Uris = new List<ImageUri> {
                                    new ImageUri {
                                        Uri = banner.MediumImageUri.Resolution720,
                                        Width = 1280,
                                        Height = (int)(1280d * (banner.MediumImageUri.AspectRatio.Y / banner.MediumImageUri.AspectRatio.X)),
                                    },
                                    new ImageUri {
                                        Uri = banner.MediumImageUri.Resolution1080,
                                        Width = 1920,
                                        Height = (int)(1920d * (banner.MediumImageUri.AspectRatio.Y / banner.MediumImageUri.AspectRatio.X)),
                                    },
                                    new ImageUri {
                                        Uri = banner.MediumImageUri.Resolution2160,
                                        Width = 4096,
                                        Height = (int)(4096d * (banner.MediumImageUri.AspectRatio.Y / banner.MediumImageUri.AspectRatio.X)),
                                    },
                                },
                                OverlayImage = banner.MediumOverlayUri == null ? null : new SvgImage
                                {
                                    Uri = banner.MediumOverlayUri,
                                },
                            };
                        }

                        // The small slot follows the same rule as the medium one. Without an image
                        // of its own it shares the large image object and ratio, and it never
                        // falls back to the medium image.
                        var smallBannerImageAspectRatio = largeBannerImageAspectRatio;
                        var smallBannerImage = largeBannerImage;
                        if (banner.SmallImageUri != null)
                        {
                            smallBannerImageAspectRatio = banner.SmallImageUri.AspectRatio.X / banner.SmallImageUri.AspectRatio.Y;
                            smallBannerImage = new JpegImage
                            {
                                Uris = new List<ImageUri> {
                                    new ImageUri {
                                        Uri = banner.SmallImageUri.Resolution720,
                                        Width = 1280,
                                        Height = (int)(1280d * (banner.SmallImageUri.AspectRatio.Y / banner.SmallImageUri.AspectRatio.X)),
                                    },
                                    new ImageUri {
                                        Uri = banner.SmallImageUri.Resolution1080,
                                        Width = 1920,
                                        Height = (int)(1920d * (banner.SmallImageUri.AspectRatio.Y / banner.SmallImageUri.AspectRatio.X)),
                                    },
                                    new ImageUri {
                                        Uri = banner.SmallImageUri.Resolution2160,
                                        Width = 4096,
                                        Height = (int)(4096d * (banner.SmallImageUri.AspectRatio.Y / banner.SmallImageUri.AspectRatio.X)),
                                    },
                                },
                                OverlayImage = banner.SmallOverlayUri == null ? null : new SvgImage
                                {
                                    Uri = banner.SmallOverlayUri,
                                },
                            };
                        }

                        // The two content alignments are optional and stay null when the banner
                        // leaves them out. The target, if there is one, is resolved before the
                        // part is stored.
                        resultPagePart = new Services.Vod.Pages.BannerPagePart
                        {
                            Title = banner.Title,
                            Content = banner.Content,
                            Target = banner.Target == null ? null : await this.vodService.GetTargetAsync(banner.Target),
                            HorizontalContentAlignment = banner.HorizontalContentAlignment.HasValue ? GetHorizontalTextAlignment(banner.HorizontalContentAlignment.Value) : (HorizontalTextAlignment?)null,
                            VerticalContentAlignment = banner.VerticalContentAlignment.HasValue ? GetVerticalTextAlignment(banner.VerticalContentAlignment.Value) : (VerticalTextAlignment?)null,
                            LargeBannerImage = largeBannerImage,
                            LargeBannerImageAspectRatio = largeBannerImageAspectRatio,
                            MediumBannerImage = mediumBannerImage,
                            MediumBannerImageAspectRatio = mediumBannerImageAspectRatio,
                            SmallBannerImage = smallBannerImage,
                            SmallBannerImageAspectRatio = smallBannerImageAspectRatio,
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.VideoPagePart video)
                    {
                        // Video parts are complete when built. Only the optional show-more target
                        // needs a lookup, and that lookup runs during page building.
                        resultPagePart = new Services.Vod.Pages.VideoPagePart
                        {
                            Uri = video.Uri,
                            Title = video.Title,
                            Content = video.Content,
                            ShowMoreTarget = video.ShowMoreTarget == null ? null : await this.vodService.GetTargetAsync(video.ShowMoreTarget),
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.GenresPagePart genres)
                    {
                        // The block is declared before the list because the list's callback
                        // captures it. The callback can only run after the assignment below, once
                        // a consumer reads an index.
                        ActionBlock<int> loadGenres = null;
                        // The count starts at the number of configured genre ids, and no slot is
                        // filled yet. The first read of any slot therefore posts its index to the
                        // loader below, which later resets the count to the number of matching
                        // genres, or to zero.
                        var genres2 = new LazyList<Services.Vod.Genres.Genre>(
                            Math.Max(0, genres.GenreIds.Count()),
                            index => loadGenres.Post(index),
                            new List<Services.Vod.Genres.Genre>());

                        // The block handles one post at a time. While its request is in flight,
                        // the queued indexes wait until the list has been refilled or emptied, and
                        // then the guard below sends them back.
                        loadGenres = new ActionBlock<int>(async index =>
                        {
                            // Every genre arrives in one request, so once slot 0 is filled, later
                            // posts for any index find their item present and return without
                            // another call.
                            if (index < 0 || index >= genres2.Count || genres2[index] != null)
                            {
                                return;
                            }

                            try
                            {
                                // Each run fetches a fresh token, the same as every other loader
                                // in this class.
                                var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                                // The request fetches the tenant's full genre list with no id
                                // filter. Only genres listed in the part are kept, and that
                                // selection happens on the client below.
                                var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/genres");
                                requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                                requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                                // A failed status throws here and lands in the catch below, which
                                // empties the row.
                                responseMessage2.EnsureSuccessStatusCode();

                                var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                                var apiGenres = JsonConvert.DeserializeObject<System.Collections.Generic.List<Services.Vod.Models.Tenant.Genres.Genre>>(jsonString2);

                                // Only genres whose id is listed in the part are kept. They keep
                                // the order of the API response, not the order of GenreIds, and
                                // ids the API does not return shrink the count.
                                apiGenres = apiGenres.Where(g => genres.GenreIds.Contains(g.Id)).ToList();
                                genres2.SetCount(apiGenres.Count());
                                // SetCount runs first, so the list already has the right size for
                                // the items written from slot 0. Each genre goes through the genre
                                // service's GetGenre.
                                genres2.SetRange(0, apiGenres.Select(g => this.vodService.Genres.GetGenre(g)));
                            }
                            catch
                            {
                                // On any failure the count drops to zero, so the genres row
                                // renders as empty instead of as placeholders.
                                genres2.SetCount(0);
                            }
                        });

                        // The description provider takes a genre id and builds that genre's
                        // show-all description through GetContentDescription. No request runs
                        // until GetContentAsync is called with the result.
                        resultPagePart = new Services.Vod.Pages.GenresPagePart
                        {
                            Genres = genres2,
                            DescriptionProvider = id => this.GetContentDescription(tenant, id),
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.WatchlistPagePart)
                    {
                        // The part is created empty, and its ContentItems stay unset until the
                        // loader has run. Until then the page shows it only as a placeholder.
                        var watchlistPagePart = new Services.Vod.Pages.WatchlistPagePart();
                        resultPagePart = watchlistPagePart;

                        // Runs once, when the page list first reaches this part's slot. It loads
                        // the first entries and then connects the part to later watchlist changes.
                        loadingAction = async () =>
                        {
                            var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                            // Asks for twelve entries plus a total count, and the total decides
                            // below whether the part stays.
                            var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist?take=12&totalCount=true");
                            requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                            requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                            var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                            responseMessage2.EnsureSuccessStatusCode();

                            var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                            var watchlistResults = JsonConvert.DeserializeObject<WatchlistResults>(jsonString2);
                            // An empty watchlist makes the action return false, so the part is
                            // removed from the page.
                            if (watchlistResults.TotalCount == 0)
                            {
                                // Returning here, before the handlers below are attached, means a
                                // dropped part never listens for watchlist changes.
                                return false;
                            }

                            // The list has one entry per returned item, at most 12 because of
                            // take, not TotalCount. It has no load callback because every item is
                            // present from the start.
                            watchlistPagePart.ContentItems = new LazyList<IContentItem>(
                                watchlistResults.Results.Count(),
                                null,
                                watchlistResults.Results.Select(w => this.vodService.Watchlist.GetWatchlistItem(w, tenant.Features.Contains(Feature.Watchlist), true)).ToList());

                            // The reload always refetches the first 12 and replaces the list
                            // contents. Errors are swallowed, so the previous items stay visible.
                            var reloadWatchlistItems = new ActionBlock<bool>(async index =>
                            {
                                // Any failure in the request or parsing ends in the empty catch,
                                // so a reload never faults the block and later posts still run.
                                try
                                {
                                    var accessToken3 = await this.vodService.Authentication.GetAccessTokenAsync();
                                    // Unlike the first load, the reload asks for no total count.
                                    // It only replaces the entries the row shows.
                                    var requestMessage3 = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist?take=12");
                                    requestMessage3.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken3);
                                    requestMessage3.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                    var responseMessage3 = await this.vodService.HttpClient.SendAsync(requestMessage3);
                                    responseMessage3.EnsureSuccessStatusCode();

                                    var jsonString3 = await responseMessage3.Content.ReadAsStringAsync();
                                    var watchlistResults2 = JsonConvert.DeserializeObject<WatchlistResults>(jsonString3);
                                    // The count follows this response before the items are
                                    // written, so a shorter watchlist also shortens the row. An
                                    // empty response leaves a row of zero items, and the part
                                    // itself stays.
                                    watchlistPagePart.ContentItems.SetCount(watchlistResults2.Results.Count());
                                    watchlistPagePart.ContentItems.SetRange(0, watchlistResults2.Results.Select(w => this.vodService.Watchlist.GetWatchlistItem(w, tenant.Features.Contains(Feature.Watchlist), true)).ToList());
                                }
                                catch
                                {
                                }
                            });

                            // Each watchlist row on a page tracks its own pending state, because
                            // this flag is captured per part.
                            var hasPendingChanges = false;
                            // Watchlist changes reload the row only while someone observes it.
                            // Otherwise the change is remembered and applied when an observer
                            // appears, which avoids requests for rows that are off screen.
                            this.vodService.Watchlist.Changed += (s, e) =>
                            {
                                // IsObserved is read when the change event fires. The post only
                                // queues a reload, and the block runs queued reloads one after
                                // another.
                                if (watchlistPagePart.ContentItems.IsObserved)
                                {
                                    reloadWatchlistItems.Post(true);
                                }
                                else
                                {
                                    // Several changes that arrive while the row is unobserved
                                    // collapse into this one flag. They cost a single reload
                                    // later.
                                    hasPendingChanges = true;
                                }
                            };

                            watchlistPagePart.ContentItems.ObserverChanged += (s, e) =>
                            {
                                // e is true when the list gains an observer. A deferred change is
                                // consumed once here and triggers a single reload.
                                if (e && hasPendingChanges)
                                {
                                    // The flag is cleared before the post, so a second observer
                                    // event that comes before the reload runs does not queue
                                    // another reload.
                                    hasPendingChanges = false;
                                    reloadWatchlistItems.Post(true);
                                }
                            };

                            // True keeps the part. The part's loader then marks it as loaded and
                            // extends the visible prefix of the page.
                            return true;
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.ContinueWatchingPagePart)
                    {
                        // Follows the same pattern as the watchlist part, with continue-watching
                        // data and no total count.
                        var continueWatchingPagePart = new Services.Vod.Pages.ContinueWatchingPagePart();
                        resultPagePart = continueWatchingPagePart;

                        loadingAction = async () =>
                        {
                            var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                            // Asks for up to 24 entries. Whether the row is empty is judged from
                            // the returned list, not from a total.
                            var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/continue-watching?take=24");
                            requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                            requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                            var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                            responseMessage2.EnsureSuccessStatusCode();

                            var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                            var continueWatchingItems = JsonConvert.DeserializeObject<List<ContinueWatchingItem>>(jsonString2);
                            // An empty continue-watching response returns false, so the row is
                            // dropped from the page.
                            if (!continueWatchingItems.Any())
                            {
                                // As with the watchlist, returning before the handlers are
                                // attached keeps a dropped row from listening for changes.
                                return false;
                            }

                            // Up to 24 items arrive at once, so this list needs no load callback.
                            continueWatchingPagePart.ContentItems = new LazyList<IContentItem>(
                                continueWatchingItems.Count,
                                null,
                                continueWatchingItems.Select(c => this.vodService.ContinueWatching.GetContinueWatchingItem(c, tenant.Features.Contains(Feature.Watchlist))).ToList());

                            // Each reload fetches the same first 24 entries as the first load.
                            // Errors are dropped, so the row keeps the entries it already had.
                            var reloadContinueWatchingItems = new ActionBlock<bool>(async index =>
                            {
                                try
                                {
                                    var accessToken3 = await this.vodService.Authentication.GetAccessTokenAsync();
                                    var requestMessage3 = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/continue-watching?take=24");
                                    requestMessage3.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken3);
                                    requestMessage3.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                    var responseMessage3 = await this.vodService.HttpClient.SendAsync(requestMessage3);
                                    responseMessage3.EnsureSuccessStatusCode();

                                    var jsonString3 = await responseMessage3.Content.ReadAsStringAsync();
                                    var continueWatchingItems2 = JsonConvert.DeserializeObject<List<ContinueWatchingItem>>(jsonString3);
                                    // The count follows the new response before the items are
                                    // written, so the row can grow or shrink on a reload.
                                    continueWatchingPagePart.ContentItems.SetCount(continueWatchingItems2.Count);
                                    continueWatchingPagePart.ContentItems.SetRange(0, continueWatchingItems2.Select(c => this.vodService.ContinueWatching.GetContinueWatchingItem(c, tenant.Features.Contains(Feature.Watchlist))).ToList());
                                }
                                catch
                                {
                                }
                            });

                            // One flag for each continue-watching row, shared by the two handlers
                            // below.
                            var hasPendingChanges = false;
                            // The reload logic mirrors the watchlist row: reload immediately when
                            // observed, otherwise defer until ObserverChanged reports an observer.
                            this.vodService.ContinueWatching.Changed += (s, e) =>
                            {
                                // While someone observes the row, every change posts a reload at
                                // once. The block runs them one after another, so they never
                                // overlap.
                                if (continueWatchingPagePart.ContentItems.IsObserved)
                                {
                                    reloadContinueWatchingItems.Post(true);
                                }
                                else
                                {
                                    hasPendingChanges = true;
                                }
                            };

                            continueWatchingPagePart.ContentItems.ObserverChanged += (s, e) =>
                            {
                                // A reload is posted only when an observer arrives and a change
                                // was missed. Losing an observer does nothing.
                                if (e && hasPendingChanges)
                                {
                                    hasPendingChanges = false;
                                    reloadContinueWatchingItems.Post(true);
                                }
                            };

                            // Keeps the row. Its loader then clears its pending entry and widens
                            // the visible part of the page.
                            return true;
                        };
                    }
                    else if (originalPagePart is Services.Vod.Models.Tenant.Pages.SearchResultPagePart search)
                    {
                        // Every search part becomes a ContentPagePart. The title and subtitle pass
                        // through, and the display mode below decides the layout.
                        var resultPart = new ContentPagePart
                        {
                            Title = search.Title,
                            Subtitle = search.Subtitle,
                        };

                        // Filtering is enabled only for the filterable display modes and never on
                        // television clients. It controls both the facet request and the filter
                        // UI.
                        var supportsFilter = false;
                        // A display mode without a case leaves Direction and DisplayMode at their
                        // defaults and supportsFilter false.
                        switch (search.DisplayMode)
                        {
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.DetailedThumbnails:
                                resultPart.Direction = ContentPagePartDirection.Vertical;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.ImageBox;
                                break;
                            // Table rows use the same thumbnail layout as Thumbnails, because the
                            // API's table mode has no layout of its own here.
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.Thumbnails:
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.Table:
                                resultPart.Direction = ContentPagePartDirection.Vertical;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.Thumbnail;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.CoverPortraits:
                                resultPart.Direction = ContentPagePartDirection.Vertical;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.PortraitCover;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.CoverLandscapes:
                                resultPart.Direction = ContentPagePartDirection.Vertical;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.LandscapeCover;
                                break;
                            // The two filterable modes are laid out like Thumbnails and Table. The
                            // only difference is that they can turn on filtering.
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.FilterableThumbnails:
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.FilterableTable:
                                resultPart.Direction = ContentPagePartDirection.Vertical;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.Thumbnail;
                                // Television clients keep the filterable layout but get no filter,
                                // and so they also request no facets.
                                if (this.vodService.Options.ClientKind != ClientKind.TelevisionApp)
                                {
                                    supportsFilter = true;
                                }
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.TeaserSlider:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.Slider;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.SmoothTeaserSlider:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.SmoothSlider;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.ScrollableHorizontalSmallTeasers:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.SmallSlider;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.ScrollableHorizontalThumbnails:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.Thumbnail;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.TeaserThumbnails:
                                resultPart.Direction = ContentPagePartDirection.Vertical;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.TeaserThumbnail;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.ScrollableHorizontalCoverPortraits:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.PortraitCover;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.ScrollableHorizontalDetailedThumbnails:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.ImageBox;
                                break;
                            case Services.Vod.Models.Tenant.Pages.SearchResultDisplayMode.ScrollableHorizontalCoverLandscapes:
                                resultPart.Direction = ContentPagePartDirection.Horizontal;
                                resultPart.DisplayMode = ContentPagePartDisplayMode.LandscapeCover;
                                break;
                        }

                        // A null Count means an open-ended row, paged by 24 with a total count. A
                        // set Count means a fixed-size row loaded in one request.
                        if (search.Count == null)
                        {
                            // Runs when the page list first reaches this row. It requests the
                            // first 24 items with a total count and facets, and builds the filter
                            // if filtering is on. It then sets up page-by-page loading for the
                            // remaining items.
                            loadingAction = async () =>
                            {
                                var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                                // The page size for the first request and for every later page.
                                // Skip is computed from it, so changing it changes both.
                                var take = 24;
                                // Holds only the kinds, with one kinds parameter per configured
                                // kind.
                                var query = string.Empty;
                                // Kinds are kept in their own query string, separate from the
                                // other criteria. FilterAsync can then replace them with the types
                                // the user picks, through BaseTypeQuery.
                                if (search.Kinds != null && search.Kinds.Any())
                                {
                                    query += "&" + string.Join("&", search.Kinds.Select(k => string.Format("kinds={0}", k)));
                                }

                                // Collects every fixed criterion except kinds. Each appended piece
                                // starts with "&", so when nothing is set the string is empty and
                                // adds nothing to the URL.
                                var query2 = string.Empty;
                                if (search.CategoryIds != null && search.CategoryIds.Any())
                                {
                                    // Criteria with several values repeat their parameter. For
                                    // example, category ids a and b give
                                    // "&categoryIds=a&categoryIds=b".
                                    query2 += "&" + string.Join("&", search.CategoryIds.Select(c => "categoryIds=" + c));
                                }

                                if (search.GenreIds != null && search.GenreIds.Any())
                                {
                                    query2 += "&" + string.Join("&", search.GenreIds.Select(g => "genreIds=" + g));
                                }

                                if (search.CollectionId != null)
                                {
                                    query2 += "&collectionId=" + search.CollectionId;
                                }

                                if (search.ChannelId != null)
                                {
                                    query2 += "&channelId=" + search.ChannelId;
                                }

                                // The numeric bounds are formatted from their values. Each bound
                                // stands alone, so a part may set only a minimum or only a
                                // maximum.
                                if (search.MinimumAgeRecommendation != null)
                                {
                                    query2 += string.Format("&minimumAgeRecommendation={0}", search.MinimumAgeRecommendation.Value);
                                }

                                if (search.MaximumAgeRecommendation != null)
                                {
                                    query2 += string.Format("&maximumAgeRecommendation={0}", search.MaximumAgeRecommendation.Value);
                                }

                                if (search.MinimumAgeRating != null)
                                {
                                    query2 += string.Format("&minimumAgeRating={0}", search.MinimumAgeRating.Value);
                                }

                                if (search.MaximumAgeRating != null)
                                {
                                    query2 += string.Format("&maximumAgeRating={0}", search.MaximumAgeRating.Value);
                                }

                                if (search.AudioLanguageId != null)
                                {
                                    query2 += "&audioLanguageId=" + search.AudioLanguageId;
                                }

                                if (search.AudioDescriptionLanguageId != null)
                                {
                                    query2 += "&audioDescriptionLanguageId=" + search.AudioDescriptionLanguageId;
                                }

                                if (search.SubtitleLanguageId != null)
                                {
                                    query2 += "&subtitleLanguageId=" + search.SubtitleLanguageId;
                                }

                                if (search.ClosedCaptionLanguageId != null)
                                {
                                    query2 += "&closedCaptionLanguageId=" + search.ClosedCaptionLanguageId;
                                }

                                if (search.ProductionCountryId != null)
                                {
                                    query2 += "&productionCountryId=" + search.ProductionCountryId;
                                }

                                // Both years are optional, so a part can fix a range that is open
                                // at one end.
                                if (search.StartYear != null)
                                {
                                    query2 += string.Format("&startYear={0}", search.StartYear);
                                }

                                if (search.EndYear != null)
                                {
                                    query2 += string.Format("&endYear={0}", search.EndYear);
                                }

                                // Facets are added only when filtering is on. Without it, the row
                                // never asks for them.
                                var query3 = string.Empty;
                                // A facet is requested only for a dimension that the page
                                // definition leaves open. For example, a part that already fixes
                                // genres gets no genre facet, so the filter offers no choices that
                                // the fixed criteria would contradict.
                                if (supportsFilter)
                                {
                                    // The kind facet is requested whenever filtering is on,
                                    // because the filter's type choices and its order rules are
                                    // read from it below.
                                    query3 += string.Format("&facets={0}", FacetKind.Kind);
                                    if (search.CategoryIds == null || !search.CategoryIds.Any())
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.Category);
                                    }

                                    if (search.GenreIds == null || !search.GenreIds.Any())
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.Genre);
                                    }

                                    if (search.AudioLanguageId == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.AudioLanguage);
                                    }

                                    if (search.AudioDescriptionLanguageId == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.AudioDescriptionLanguage);
                                    }

                                    if (search.SubtitleLanguageId == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.SubtitleLanguage);
                                    }

                                    if (search.ClosedCaptionLanguageId == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.ClosedCaptionLanguage);
                                    }

                                    // Age recommendation and age rating each count as one
                                    // dimension. Fixing either bound, minimum or maximum, removes
                                    // that dimension's facet.
                                    if (search.MinimumAgeRecommendation == null && search.MaximumAgeRecommendation == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.AgeRecommendation);
                                    }

                                    if (search.MinimumAgeRating == null && search.MaximumAgeRating == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.AgeRating);
                                    }

                                    if (search.ProductionCountryId == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.ProductionCountry);
                                    }

                                    // Likewise, the date facet is dropped as soon as either year
                                    // is fixed.
                                    if (search.StartYear == null && search.EndYear == null)
                                    {
                                        query3 += string.Format("&facets={0}", FacetKind.Date);
                                    }
                                }

                                // baseQuery holds take and the fixed criteria without kinds or
                                // order. It is reused for later pages and as the filter's base.
                                var baseQuery = string.Format("take={0}{1}", take, query2);
                                // totalCount and facets are requested only on this first call. The
                                // page requests that follow at skip offsets send neither.
                                var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?totalCount=true&orderBy={search.OrderBy}&sortDirection={search.SortDirection}&{baseQuery}{query}{query3}");
                                requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                                requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                                responseMessage2.EnsureSuccessStatusCode();

                                var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                                // The first response carries the total count and, when they were
                                // requested, the facets that the filter below reads.
                                var searchResults = JsonConvert.DeserializeObject<SearchResults>(jsonString2);

                                // The filter is built from this first response only. Later page
                                // loads never update it.
                                if (supportsFilter)
                                {
                                    var availableOrders = new List<ContentOrder> { ContentOrder.New, ContentOrder.Trending, ContentOrder.Ascending, ContentOrder.Descending };
                                    // Filled in the fixed order Movie, Series, Season, Episode,
                                    // Collection, Person, adding each kind that appears in the
                                    // kind facet.
                                    var availableContentTypes = new List<ContentType>();
                                    // Reads Facets.Kinds directly, so it depends on the kind facet
                                    // that is always requested when filtering is on.
                                    if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Movie))
                                    {
                                        availableContentTypes.Add(ContentType.Movie);
                                    }

                                    if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Series))
                                    {
                                        availableContentTypes.Add(ContentType.Series);
                                    }

                                    if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Season))
                                    {
                                        availableContentTypes.Add(ContentType.Season);
                                    }

                                    if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Episode))
                                    {
                                        availableContentTypes.Add(ContentType.Episode);
                                    }

                                    // Rankings by Trending are not offered once collections appear
                                    // among the results. Good is listed in the exclusion as well
                                    // but is never in the starting list.
                                    if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Collection))
                                    {
                                        availableOrders = availableOrders.Where(a => a != ContentOrder.Trending && a != ContentOrder.Good).ToList();
                                        availableContentTypes.Add(ContentType.Collection);
                                    }

                                    // Persons remove the same orders as collections.
                                    if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Person))
                                    {
                                        availableOrders = availableOrders.Where(a => a != ContentOrder.Trending && a != ContentOrder.Good).ToList();
                                        availableContentTypes.Add(ContentType.Person);
                                    }

                                    // Only four orderBy and direction pairs map to a user-facing
                                    // order. Any other pair leaves order null, and the filter then
                                    // shows no preselected order.
                                    ContentOrder? order = null;
                                    // At most one of the four checks can set order, because each
                                    // one needs a different pair of field and direction.
                                    if (search.OrderBy == SearchResultProperty.ActiveSinceDateTime && search.SortDirection == SortDirection.Descending)
                                    {
                                        order = ContentOrder.New;
                                    }

                                    if (search.OrderBy == SearchResultProperty.ImpressionScore && search.SortDirection == SortDirection.Descending)
                                    {
                                        order = ContentOrder.Trending;
                                    }

                                    if (search.OrderBy == SearchResultProperty.Title && search.SortDirection == SortDirection.Ascending)
                                    {
                                        order = ContentOrder.Ascending;
                                    }

                                    if (search.OrderBy == SearchResultProperty.Title && search.SortDirection == SortDirection.Descending)
                                    {
                                        order = ContentOrder.Descending;
                                    }

                                    // A mapped order that the result kinds ruled out falls back to
                                    // null. The filter never preselects an order it does not list.
                                    if (order.HasValue && !availableOrders.Contains(order.Value))
                                    {
                                        order = null;
                                    }

                                    // The filter is attached before the empty check below. If the
                                    // result is empty, the part is dropped anyway.
                                    resultPart.SupportsFilter = true;
                                    // Each call builds a new ContentFilter from the data captured
                                    // here, and the facet lists are converted again on every call.
                                    // When order is null, the row's own orderBy and sortDirection
                                    // are added to BaseQuery, so FilterAsync keeps the row's
                                    // sorting even though it sends no order of its own.
                                    // BaseTypeQuery holds the row's kinds.
                                    resultPart.FilterProvider = () =>
                                    {
                                        return new ContentFilter
                                        {
                                            BaseQuery = baseQuery + (!order.HasValue ? string.Format("&orderBy={0}&sortDirection={1}", search.OrderBy, search.SortDirection) : string.Empty),
                                            BaseTypeQuery = query,
                                            IsPaginationEnabled = true,
                                            AvailableCategories = searchResults.Facets.Categories == null ? new System.Collections.Generic.List<Services.Vod.Categories.Category>() : searchResults.Facets.Categories.Select(c => this.vodService.Categories.GetCategory(c)).ToList(),
                                            AvailableGenres = searchResults.Facets.Genres == null ? new System.Collections.Generic.List<Services.Vod.Genres.Genre>() : searchResults.Facets.Genres.Select(g => this.vodService.Genres.GetGenre(g)).ToList(),
                                            AvailableAudioLanguages = searchResults.Facets.AudioLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.AudioLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                            AvailableAudioDescriptionLanguages = searchResults.Facets.AudioDescriptionLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.AudioDescriptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                            AvailableSubtitleLanguages = searchResults.Facets.SubtitleLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.SubtitleLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                            AvailableClosedCaptionLanguages = searchResults.Facets.ClosedCaptionLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.ClosedCaptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                            AvailableAgeRecommendations = searchResults.Facets.AgeRecommendations == null ? new System.Collections.Generic.List<AgeRecommendationRange>() : searchResults.Facets.AgeRecommendations.Select(a => new AgeRecommendationRange { Minimum = a.Minimum, Maximum = a.Maximum }).ToList(),
                                            AvailableAgeRating = searchResults.Facets.AgeRating == null ? null : new AgeRatingRange { Minimum = searchResults.Facets.AgeRating.Minimum, Maximum = searchResults.Facets.AgeRating.Maximum },
                                            AvailableProductionCountries = searchResults.Facets.ProductionCountries == null ? new System.Collections.Generic.List<Services.Vod.Geography.Country>() : searchResults.Facets.ProductionCountries.Select(c => this.vodService.Geography.GetCountry(c)).ToList(),
                                            AvailableDates = searchResults.Facets.Dates == null ? new System.Collections.Generic.List<DateRange>() : searchResults.Facets.Dates.Select(d => new DateRange { StartYear = d.StartYear, EndYear = d.EndYear, Title = string.Format("{0} - {1}", d.StartYear, d.EndYear) }).ToList(),

                                            AvailableOrders = availableOrders,
                                            Order = order,
                                            AvailableTypes = availableContentTypes,
                                        };
                                    };
                                }

                                // No matches means the action returns false and the search row is
                                // removed from the page.
                                if (searchResults.TotalCount == 0)
                                {
                                    return false;
                                }

                                // Same two-step setup as the genre loader: the callback captures
                                // this variable, and the variable holds the block before anything
                                // can read the list.
                                ActionBlock<int> loadItems = null;
                                // The total comes from the response because totalCount=true was
                                // sent. The first page fills the leading slots, and the rest stay
                                // null until accessed.
                                var contentItems = new LazyList<IContentItem>(
                                    searchResults.TotalCount.Value,
                                    index => loadItems.Post(index),
                                    searchResults.Results.Select(w => this.vodService.Search.GetSearchResultItem(w, tenant.Features.Contains(Feature.Watchlist))));

                                loadItems = new ActionBlock<int>(async index =>
                                {
                                    // This guard drops out-of-range requests and indexes that are
                                    // already filled. Several indexes of one page can be posted
                                    // before the first response arrives, but the block handles
                                    // them one at a time, and once SetRange has filled the page
                                    // the later ones return early.
                                    if (index < 0 || index >= contentItems.Count || contentItems[index] != null)
                                    {
                                        return;
                                    }

                                    try
                                    {
                                        // A fresh token for each page request.
                                        var accessToken3 = await this.vodService.Authentication.GetAccessTokenAsync();
                                        // The index is rounded down to the start of its page of 24
                                        // (the same take sent in baseQuery), so one request fills
                                        // a whole page. For example, index 50 gives skip 48, and
                                        // the request fills items 48 to 71.
                                        var skip = take * (int)Math.Floor(1.0 * index / take);
                                        // The page request repeats the order, take, fixed criteria
                                        // and kinds of the first request, so the pages line up
                                        // with its sorting. Only skip is new.
                                        var requestMessage3 = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?skip={skip}&orderBy={search.OrderBy}&sortDirection={search.SortDirection}&{baseQuery}{query}");
                                        requestMessage3.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken3);
                                        requestMessage3.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                        var responseMessage3 = await this.vodService.HttpClient.SendAsync(requestMessage3);
                                        responseMessage3.EnsureSuccessStatusCode();

                                        var jsonString3 = await responseMessage3.Content.ReadAsStringAsync();
                                        var searchResults2 = JsonConvert.DeserializeObject<SearchResults>(jsonString3);
                                        // No count is updated on a page load; the total count from
                                        // the first response stays. Failures are swallowed, so the
                                        // affected slots stay null and a later access posts the
                                        // index again.
                                        contentItems.SetRange(skip, searchResults2.Results.Select(w => this.vodService.Search.GetSearchResultItem(w, tenant.Features.Contains(Feature.Watchlist))));
                                    }
                                    catch
                                    {
                                    }
                                });

                                // Attached only inside the loader, so the row's ContentItems stay
                                // unset until its loader has run.
                                resultPart.ContentItems = contentItems;
                                // True keeps the row. An empty result returned false further up.
                                return true;
                            };

                            // The part is stored now, before its items exist. The page shows it as
                            // a placeholder until its loader has filled it.
                            resultPagePart = resultPart;
                        }
                        else
                        {
                            // For a fixed-size row the kinds go into typeQuery and the other
                            // criteria into query. These names hold different things than in the
                            // open-ended branch.
                            var typeQuery = string.Empty;
                            if (search.Kinds != null && search.Kinds.Any())
                            {
                                typeQuery += "&" + string.Join("&", search.Kinds.Select(k => string.Format("kinds={0}", k)));
                            }

                            // Collects the same fixed criteria, in the same order, as the
                            // open-ended branch.
                            var query = string.Empty;
                            if (search.CategoryIds != null && search.CategoryIds.Any())
                            {
                                query += "&" + string.Join("&", search.CategoryIds.Select(c => "categoryIds=" + c));
                            }

                            if (search.GenreIds != null && search.GenreIds.Any())
                            {
                                query += "&" + string.Join("&", search.GenreIds.Select(g => "genreIds=" + g));
                            }

                            if (search.CollectionId != null)
                            {
                                query += "&collectionId=" + search.CollectionId;
                            }

                            if (search.ChannelId != null)
                            {
                                query += "&channelId=" + search.ChannelId;
                            }

                            if (search.MinimumAgeRecommendation != null)
                            {
                                query += string.Format("&minimumAgeRecommendation={0}", search.MinimumAgeRecommendation.Value);
                            }

                            if (search.MaximumAgeRecommendation != null)
                            {
                                query += string.Format("&maximumAgeRecommendation={0}", search.MaximumAgeRecommendation.Value);
                            }

                            if (search.MinimumAgeRating != null)
                            {
                                query += string.Format("&minimumAgeRating={0}", search.MinimumAgeRating.Value);
                            }

                            if (search.MaximumAgeRating != null)
                            {
                                query += string.Format("&maximumAgeRating={0}", search.MaximumAgeRating.Value);
                            }

                            if (search.AudioLanguageId != null)
                            {
                                query += "&audioLanguageId=" + search.AudioLanguageId;
                            }

                            if (search.AudioDescriptionLanguageId != null)
                            {
                                query += "&audioDescriptionLanguageId=" + search.AudioDescriptionLanguageId;
                            }

                            if (search.SubtitleLanguageId != null)
                            {
                                query += "&subtitleLanguageId=" + search.SubtitleLanguageId;
                            }

                            if (search.ClosedCaptionLanguageId != null)
                            {
                                query += "&closedCaptionLanguageId=" + search.ClosedCaptionLanguageId;
                            }

                            if (search.ProductionCountryId != null)
                            {
                                query += "&productionCountryId=" + search.ProductionCountryId;
                            }

                            if (search.StartYear != null)
                            {
                                query += string.Format("&startYear={0}", search.StartYear);
                            }

                            if (search.EndYear != null)
                            {
                                query += string.Format("&endYear={0}", search.EndYear);
                            }

                            // Here query2 holds the facets, whereas in the open-ended branch
                            // query2 held the criteria.
                            var query2 = string.Empty;
                            // Facets are prepared for filterable parts, and also for show-all
                            // parts outside TV apps, where they are passed on through the
                            // description. The row request itself includes them only when
                            // supportsFilter is set.
                            if (supportsFilter || (search.IsShowAllEnabled && this.vodService.Options.ClientKind != ClientKind.TelevisionApp))
                            {
                                query2 += string.Format("&facets={0}", FacetKind.Kind);
                                if (search.CategoryIds == null || !search.CategoryIds.Any())
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.Category);
                                }

                                if (search.GenreIds == null || !search.GenreIds.Any())
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.Genre);
                                }

                                if (search.AudioLanguageId == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.AudioLanguage);
                                }

                                if (search.AudioDescriptionLanguageId == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.AudioDescriptionLanguage);
                                }

                                if (search.SubtitleLanguageId == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.SubtitleLanguage);
                                }

                                if (search.ClosedCaptionLanguageId == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.ClosedCaptionLanguage);
                                }

                                if (search.MinimumAgeRecommendation == null && search.MaximumAgeRecommendation == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.AgeRecommendation);
                                }

                                if (search.MinimumAgeRating == null && search.MaximumAgeRating == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.AgeRating);
                                }

                                if (search.ProductionCountryId == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.ProductionCountry);
                                }

                                if (search.StartYear == null && search.EndYear == null)
                                {
                                    query2 += string.Format("&facets={0}", FacetKind.Date);
                                }
                            }

                            // Count serves as the take, so one request returns the whole
                            // fixed-size row.
                            var baseQuery2 = string.Format("take={0}{1}", search.Count, query);

                            // Declared before the list so that the list's callback can capture it.
                            // The block is assigned before any read of the list can post to it.
                            ActionBlock<int> loadItems = null;
                            // The row starts with Count empty slots and has no page-level loader,
                            // so it is built synchronously. Its single request runs on the first
                            // read of any slot. A negative Count gives an empty row.
                            var contentItems = new LazyList<IContentItem>(
                                Math.Max(0, search.Count.Value),
                                index => loadItems.Post(index),
                                new System.Collections.Generic.List<IContentItem>());

                            loadItems = new ActionBlock<int>(async index =>
                            {
                                // A single request fills the whole row, so after the first
                                // successful load every other index returns here.
                                if (index < 0 || index >= contentItems.Count || contentItems[index] != null)
                                {
                                    return;
                                }

                                try
                                {
                                    // A fresh token when the row's request actually runs.
                                    var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                                    // One request returns the whole row, up to Count items, with
                                    // no skip and no total count.
                                    var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?orderBy={search.OrderBy}&sortDirection={search.SortDirection}&{baseQuery2}{typeQuery}{(supportsFilter ? query2 : string.Empty)}");
                                    requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                                    requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                                    var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                                    responseMessage2.EnsureSuccessStatusCode();

                                    var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                                    var searchResults = JsonConvert.DeserializeObject<SearchResults>(jsonString2);

                                    // A show-all row offers a description instead of a filter, so
                                    // filter data is built only when show-all is off.
                                    if (supportsFilter && !search.IsShowAllEnabled)
                                    {
                                        // Uses the same rules for orders and types as the
                                        // open-ended branch, computed inside the loader from this
                                        // row's single response.
                                        var availableOrders = new List<ContentOrder> { ContentOrder.New, ContentOrder.Trending, ContentOrder.Ascending, ContentOrder.Descending };
                                        var availableContentTypes = new List<ContentType>();
                                        if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Movie))
                                        {
                                            availableContentTypes.Add(ContentType.Movie);
                                        }

                                        if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Series))
                                        {
                                            availableContentTypes.Add(ContentType.Series);
                                        }

                                        if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Season))
                                        {
                                            availableContentTypes.Add(ContentType.Season);
                                        }

                                        if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Episode))
                                        {
                                            availableContentTypes.Add(ContentType.Episode);
                                        }

                                        if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Collection))
                                        {
                                            availableOrders = availableOrders.Where(a => a != ContentOrder.Trending && a != ContentOrder.Good).ToList();
                                            availableContentTypes.Add(ContentType.Collection);
                                        }

                                        if (searchResults.Facets.Kinds.Contains(SearchResultItemKind.Person))
                                        {
                                            availableOrders = availableOrders.Where(a => a != ContentOrder.Trending && a != ContentOrder.Good).ToList();
                                            availableContentTypes.Add(ContentType.Person);
                                        }

                                        ContentOrder? order = null;
                                        if (search.OrderBy == SearchResultProperty.ActiveSinceDateTime && search.SortDirection == SortDirection.Descending)
                                        {
                                            order = ContentOrder.New;
                                        }

                                        if (search.OrderBy == SearchResultProperty.ImpressionScore && search.SortDirection == SortDirection.Descending)
                                        {
                                            order = ContentOrder.Trending;
                                        }

                                        if (search.OrderBy == SearchResultProperty.Title && search.SortDirection == SortDirection.Ascending)
                                        {
                                            order = ContentOrder.Ascending;
                                        }

                                        if (search.OrderBy == SearchResultProperty.Title && search.SortDirection == SortDirection.Descending)
                                        {
                                            order = ContentOrder.Descending;
                                        }

                                        if (order.HasValue && !availableOrders.Contains(order.Value))
                                        {
                                            order = null;
                                        }

                                        // The FilterProvider is set only once this response has
                                        // arrived, while SupportsFilter is already set when the
                                        // part is built, so the provider stays unset until the row
                                        // first loads. IsPaginationEnabled is false, so
                                        // FilterAsync returns one complete, non-paged list for
                                        // this filter.
                                        resultPart.FilterProvider = () =>
                                        {
                                            return new ContentFilter
                                            {
                                                BaseQuery = baseQuery2 + (!order.HasValue ? string.Format("&orderBy={0}&sortDirection={1}", search.OrderBy, search.SortDirection) : string.Empty),
                                                BaseTypeQuery = typeQuery,
                                                IsPaginationEnabled = false,
                                                AvailableCategories = searchResults.Facets.Categories == null ? new System.Collections.Generic.List<Services.Vod.Categories.Category>() : searchResults.Facets.Categories.Select(c => this.vodService.Categories.GetCategory(c)).ToList(),
                                                AvailableGenres = searchResults.Facets.Genres == null ? new System.Collections.Generic.List<Services.Vod.Genres.Genre>() : searchResults.Facets.Genres.Select(g => this.vodService.Genres.GetGenre(g)).ToList(),
                                                AvailableAudioLanguages = searchResults.Facets.AudioLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.AudioLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                                AvailableAudioDescriptionLanguages = searchResults.Facets.AudioDescriptionLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.AudioDescriptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                                AvailableSubtitleLanguages = searchResults.Facets.SubtitleLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.SubtitleLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                                AvailableClosedCaptionLanguages = searchResults.Facets.ClosedCaptionLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : searchResults.Facets.ClosedCaptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                                                AvailableAgeRecommendations = searchResults.Facets.AgeRecommendations == null ? new System.Collections.Generic.List<AgeRecommendationRange>() : searchResults.Facets.AgeRecommendations.Select(a => new AgeRecommendationRange { Minimum = a.Minimum, Maximum = a.Maximum }).ToList(),
                                                AvailableAgeRating = searchResults.Facets.AgeRating == null ? null : new AgeRatingRange { Minimum = searchResults.Facets.AgeRating.Minimum, Maximum = searchResults.Facets.AgeRating.Maximum },
                                                AvailableProductionCountries = searchResults.Facets.ProductionCountries == null ? new System.Collections.Generic.List<Services.Vod.Geography.Country>() : searchResults.Facets.ProductionCountries.Select(c => this.vodService.Geography.GetCountry(c)).ToList(),
                                                AvailableDates = searchResults.Facets.Dates == null ? new System.Collections.Generic.List<DateRange>() : searchResults.Facets.Dates.Select(d => new DateRange { StartYear = d.StartYear, EndYear = d.EndYear, Title = string.Format("{0} - {1}", d.StartYear, d.EndYear) }).ToList(),

                                                AvailableOrders = availableOrders,
                                                Order = order,
                                                AvailableTypes = availableContentTypes,
                                            };
                                        };
                                    }

                                    // The result is cut to Count, and the list shrinks to what was
                                    // actually returned. For example, Count 20 with 8 results
                                    // gives 8 items.
                                    contentItems.SetCount(searchResults.Results.Take(search.Count.Value).Count());
                                    // The items come from the same capped sequence as the count
                                    // above, so the count and the written items always match.
                                    contentItems.SetRange(0, searchResults.Results.Take(search.Count.Value).Select(w => this.vodService.Search.GetSearchResultItem(w, tenant.Features.Contains(Feature.Watchlist))));
                                }
                                catch
                                {
                                    // A failure empties the row instead of leaving placeholders
                                    // that would post the same request again.
                                    contentItems.SetCount(0);
                                }
                            });

                            resultPart.ContentItems = contentItems;
                            // A filterable row without show-all gets the filter. A row with
                            // show-all gets a description instead, even when it is filterable.
                            if (supportsFilter && !search.IsShowAllEnabled)
                            {
                                resultPart.SupportsFilter = true;
                            }
                            else if (search.IsShowAllEnabled)
                            {
                                // The show-all view always pages by 24 and sorts by title
                                // ascending, whatever order the row itself uses. It reuses the
                                // row's fixed criteria and kinds.
                                var take = 24;
                                // Marks the row as having a show-all view. Clients reach that view
                                // through the provider below.
                                resultPart.SupportsDescription = true;
                                // Each call builds a new description. FacetsQuery is empty unless
                                // filtering applies, or show-all is on outside television clients,
                                // which is the condition that built query2.
                                resultPart.DescriptionProvider = () => new ContentDescription
                                {
                                    BaseQuery = $"take={take}{query}",
                                    BaseTypeQuery = typeQuery,
                                    FacetsQuery = query2,
                                    Take = take,
                                    OrderBy = SearchResultProperty.Title,
                                    SortDirection = SortDirection.Ascending,
                                    IsPaginationEnabled = true,
                                };
                            }

                            // The part is stored at once. Its items load on first access through
                            // the block above.
                            resultPagePart = resultPart;
                        }
                    }

                    // Parts of unknown kinds leave resultPagePart null and are skipped, so they
                    // take up no slot in either list.
                    if (resultPagePart != null)
                    {
                        // The part is added here, and its entry in the loader list follows in the
                        // same step, so both lists have the same length after each pass of the
                        // loop.
                        allPageParts.Add(resultPagePart);
                        if (loadingAction == null)
                        {
                            // A null slot marks a part that is complete as soon as it is built. It
                            // keeps allLoadingActionBlocks index-aligned with allPageParts.
                            allLoadingActionBlocks.Add(null);
                        }
                        else
                        {
                            // Each part with a loading action gets its own single-message loader.
                            // The loader runs the action, then widens the visible prefix of the
                            // page. An ActionBlock handles one message at a time by default, so
                            // repeated posts for the same part run one after another, never in
                            // parallel.
                            allLoadingActionBlocks.Add(new ActionBlock<bool>(async a =>
                            {
                                // The position is looked up again at run time instead of being
                                // captured here. An earlier loader may have removed a part that
                                // returned false, which shifts every later part one slot to the
                                // left.
                                var index = allPageParts.IndexOf(resultPagePart);
                                // A null slot means this part has already loaded. Posts queued
                                // before the first run finished end here and do nothing, so the
                                // action runs once per part.
                                if (allLoadingActionBlocks[index] == null)
                                {
                                    return;
                                }

                                var preserveLoadedPagePart = false;
                                try
                                {
                                    // The action returns true to keep the part and false to drop
                                    // it, for example when the watchlist is empty. An exception
                                    // counts as false, so a failing row disappears instead of
                                    // failing the page.
                                    preserveLoadedPagePart = await loadingAction();
                                }
                                catch
                                {
                                }

                                // The slot is cleared before any removal. When the part is kept,
                                // the prefix computations below already treat it as loaded.
                                allLoadingActionBlocks[index] = null;
                                if (!preserveLoadedPagePart)
                                {
                                    // Both lists are shortened together, so they stay
                                    // index-aligned. After this, index points at the part that
                                    // followed the removed one.
                                    allPageParts.RemoveAt(index);
                                    allLoadingActionBlocks.RemoveAt(index);
                                }

                                // This collects the parts that become visible from index onward. A
                                // part is taken while the part before it has no pending loader.
                                // For example, with loaders [none, W, none, S, none] and W just
                                // loaded at index 1, this takes parts 1, 2 and 3 and stops before
                                // 4, because part 3 (S) is still pending.
                                var tempPageParts = allPageParts.Skip(index).TakeWhile((_, i) => index + i == 0 || allLoadingActionBlocks[index + i - 1] == null).ToList();
                                // The last collected part may still have a pending loader. It is
                                // replaced by null so the lazy list shows it as not yet loaded,
                                // and touching it posts its loader through the callback given at
                                // construction.
                                if (tempPageParts.Count > 0 && allLoadingActionBlocks[index + (tempPageParts.Count - 1)] != null)
                                {
                                    tempPageParts[tempPageParts.Count - 1] = null;
                                }

                                // The new count is the length of the whole visible prefix,
                                // measured from the start with the same rule as above. In the
                                // example above it becomes 4. The first entry is always taken.
                                results.SetCount(allPageParts.TakeWhile((_, i) => i == 0 || allLoadingActionBlocks[i - 1] == null).Count());
                                // Items are written only from index on. Entries before index were
                                // already exposed and are left as they are.
                                results.SetRange(index, tempPageParts);
                            }));
                        }
                    }
                }

                // This is the initially visible prefix. Part 0 is always included, and every later
                // part only while the part before it has no pending loader. A part that still has
                // to load is therefore always the last visible one. Example: loaders [none, W,
                // none, S] give two visible parts.
                var validPageParts = allPageParts.TakeWhile((_, i) => i == 0 || allLoadingActionBlocks[i - 1] == null).ToList();
                // If the last visible part still has to load, it is exposed as a null placeholder.
                // The list's load callback then fires when the UI reaches that slot, which starts
                // loading it.
                if (validPageParts.Count > 0 && allLoadingActionBlocks[validPageParts.Count - 1] != null)
                {
                    validPageParts[validPageParts.Count - 1] = null;
                }

                // results must be assigned before any loader runs, because the loaders call
                // SetCount and SetRange on it. Loaders run only after a post from this list's
                // callback, so the order holds.
                results = new LazyList<Services.Vod.Pages.PagePart>(
                    validPageParts.Count,
                    index => allLoadingActionBlocks[index]?.Post(true),
                    validPageParts);

                // The returned page carries the API id and title, the resolved highlight color
                // (which may be null), and the lazy parts list that the loaders keep updating
                // after this method returns.
                return new Services.Vod.Pages.Page
                {
                    Id = page.Id,
                    Title = page.Title,
                    HighlightColor = highlightColor,
                    Parts = results,
                };
            }
            catch (Exception exception)
            {
                // Every failure, including the status-code exception above, is wrapped again in a
                // ServiceException. Background loaders never reach this handler, because their
                // errors are caught where they run.
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Runs the search described by a ContentDescription, such as the ones from show-all rows
        /// and genre parts. It returns Content with filter data for clients other than television
        /// apps, and a lazy item list. When pagination is enabled, that list loads page by page
        /// using the description's Take.
        /// </summary>
        public async Task<Content> GetContentAsync(ContentDescription description)
        {
            // As in GetPageAsync, the tenant and token come before the try, so their failures are
            // not wrapped.
            var tenant = await this.vodService.GetTenantAsync();
            var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();
            try
            {
                // Holds only the total-count flag, which is added below for paged content.
                var orderQuery = string.Empty;
                // A total count is needed only for paged content, where it sizes the lazy list.
                if (description.IsPaginationEnabled)
                {
                    orderQuery += "&totalCount=true";
                }

                // The first request includes the facets for the filter. Later page requests leave
                // them out.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?orderBy={description.OrderBy}&sortDirection={description.SortDirection}&{description.BaseQuery}{description.BaseTypeQuery}{description.FacetsQuery}{orderQuery}");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);
                // A failed status throws with its code, and the catch below wraps it again.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var jsonString = await responseMessage.Content.ReadAsStringAsync();
                // Kept for the filter provider, which reads its facets each time it is called.
                var initialSearchResults = JsonConvert.DeserializeObject<SearchResults>(jsonString);

                // Content starts empty. The filter data and items are filled in below.
                var content = new Content();
                // Television clients never get filter data, so SupportsFilter stays at its default
                // for them.
                if (this.vodService.Options.ClientKind != ClientKind.TelevisionApp)
                {
                    // Orders and types follow the same rules as for search rows on a page: results
                    // with collections or persons drop Trending, and the types follow the kind
                    // facet.
                    var availableOrders = new List<ContentOrder> { ContentOrder.New, ContentOrder.Trending, ContentOrder.Ascending, ContentOrder.Descending };
                    var availableContentTypes = new List<ContentType>();
                    // Reads the kind facet directly. The description providers in this class
                    // request it whenever the client is not a television app, which is the same
                    // condition as this branch.
                    if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Movie))
                    {
                        availableContentTypes.Add(ContentType.Movie);
                    }

                    if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Series))
                    {
                        availableContentTypes.Add(ContentType.Series);
                    }

                    if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Season))
                    {
                        availableContentTypes.Add(ContentType.Season);
                    }

                    if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Episode))
                    {
                        availableContentTypes.Add(ContentType.Episode);
                    }

                    if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Collection))
                    {
                        availableOrders = availableOrders.Where(a => a != ContentOrder.Trending && a != ContentOrder.Good).ToList();
                        availableContentTypes.Add(ContentType.Collection);
                    }

                    if (initialSearchResults.Facets.Kinds.Contains(SearchResultItemKind.Person))
                    {
                        availableOrders = availableOrders.Where(a => a != ContentOrder.Trending && a != ContentOrder.Good).ToList();
                        availableContentTypes.Add(ContentType.Person);
                    }

                    // Uses the same four pairs as the search rows. The title-ascending default of
                    // show-all and genre descriptions maps to Ascending.
                    ContentOrder? order = null;
                    if (description.OrderBy == SearchResultProperty.ActiveSinceDateTime && description.SortDirection == SortDirection.Descending)
                    {
                        order = ContentOrder.New;
                    }

                    if (description.OrderBy == SearchResultProperty.ImpressionScore && description.SortDirection == SortDirection.Descending)
                    {
                        order = ContentOrder.Trending;
                    }

                    if (description.OrderBy == SearchResultProperty.Title && description.SortDirection == SortDirection.Ascending)
                    {
                        order = ContentOrder.Ascending;
                    }

                    if (description.OrderBy == SearchResultProperty.Title && description.SortDirection == SortDirection.Descending)
                    {
                        order = ContentOrder.Descending;
                    }

                    if (order.HasValue && !availableOrders.Contains(order.Value))
                    {
                        order = null;
                    }

                    // Set only outside television clients. Inside this branch the filter is always
                    // offered.
                    content.SupportsFilter = true;
                    // The filter keeps the description's pagination setting and page query. When
                    // order stays null, the original sort is added so FilterAsync still sorts the
                    // same way.
                    content.FilterProvider = () =>
                    {
                        return new ContentFilter
                        {
                            BaseQuery = description.BaseQuery + (!order.HasValue ? string.Format("&orderBy={0}&sortDirection={1}", description.OrderBy, description.SortDirection) : string.Empty),
                            BaseTypeQuery = description.BaseTypeQuery,
                            IsPaginationEnabled = description.IsPaginationEnabled,
                            AvailableCategories = initialSearchResults.Facets.Categories == null ? new System.Collections.Generic.List<Services.Vod.Categories.Category>() : initialSearchResults.Facets.Categories.Select(c => this.vodService.Categories.GetCategory(c)).ToList(),
                            AvailableGenres = initialSearchResults.Facets.Genres == null ? new System.Collections.Generic.List<Services.Vod.Genres.Genre>() : initialSearchResults.Facets.Genres.Select(g => this.vodService.Genres.GetGenre(g)).ToList(),
                            AvailableAudioLanguages = initialSearchResults.Facets.AudioLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : initialSearchResults.Facets.AudioLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                            AvailableAudioDescriptionLanguages = initialSearchResults.Facets.AudioDescriptionLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : initialSearchResults.Facets.AudioDescriptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                            AvailableSubtitleLanguages = initialSearchResults.Facets.SubtitleLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : initialSearchResults.Facets.SubtitleLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                            AvailableClosedCaptionLanguages = initialSearchResults.Facets.ClosedCaptionLanguages == null ? new System.Collections.Generic.List<Services.Vod.Geography.Language>() : initialSearchResults.Facets.ClosedCaptionLanguages.Select(l => this.vodService.Geography.GetLanguage(l)).ToList(),
                            AvailableAgeRecommendations = initialSearchResults.Facets.AgeRecommendations == null ? new System.Collections.Generic.List<AgeRecommendationRange>() : initialSearchResults.Facets.AgeRecommendations.Select(a => new AgeRecommendationRange { Minimum = a.Minimum, Maximum = a.Maximum }).ToList(),
                            AvailableAgeRating = initialSearchResults.Facets.AgeRating == null ? null : new AgeRatingRange { Minimum = initialSearchResults.Facets.AgeRating.Minimum, Maximum = initialSearchResults.Facets.AgeRating.Maximum },
                            AvailableProductionCountries = initialSearchResults.Facets.ProductionCountries == null ? new System.Collections.Generic.List<Services.Vod.Geography.Country>() : initialSearchResults.Facets.ProductionCountries.Select(c => this.vodService.Geography.GetCountry(c)).ToList(),
                            AvailableDates = initialSearchResults.Facets.Dates == null ? new System.Collections.Generic.List<DateRange>() : initialSearchResults.Facets.Dates.Select(d => new DateRange { StartYear = d.StartYear, EndYear = d.EndYear, Title = string.Format("{0} - {1}", d.StartYear, d.EndYear) }).ToList(),

                            AvailableOrders = availableOrders,
                            Order = order,
                            AvailableTypes = availableContentTypes,
                        };
                    };
                }

                // Without pagination, all results arrive at once and the list needs no load
                // callback.
                if (!description.IsPaginationEnabled)
                {
                    // All results are present at once, so the list has no load callback, and its
                    // size is exactly the number returned.
                    content.ContentItems = new LazyList<IContentItem>(
                        initialSearchResults.Results.Count(),
                        null,
                        initialSearchResults.Results.Select(w => this.vodService.Search.GetSearchResultItem(w, tenant.Features.Contains(Feature.Watchlist))));

                    // The non-paged result ends here, with no loader block.
                    return content;
                }

                // Same two-step setup as the other paged lists: the callback captures this
                // variable before anything can read the list.
                ActionBlock<int> loadItems = null;
                // Sized by the total count, which the request above asked for because pagination
                // is enabled. The first page fills the leading slots.
                var contentItems = new LazyList<IContentItem>(
                    initialSearchResults.TotalCount.Value,
                    index => loadItems.Post(index),
                    initialSearchResults.Results.Select(w => this.vodService.Search.GetSearchResultItem(w, tenant.Features.Contains(Feature.Watchlist))));

                loadItems = new ActionBlock<int>(async index =>
                {
                    // Out-of-range and already-filled indexes return at once, so repeated posts
                    // for one page cost nothing once that page has arrived.
                    if (index < 0 || index >= contentItems.Count || contentItems[index] != null)
                    {
                        return;
                    }

                    try
                    {
                        var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                        // The page size comes from the description. Its Take has to match the take
                        // inside BaseQuery, or skip would not line up with the items each response
                        // returns.
                        var skip = description.Take * (int)Math.Floor(1.0 * index / description.Take);
                        // Later pages send neither facets nor a total count. They repeat the
                        // order, base query and kinds of the first request.
                        var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?skip={skip}&orderBy={description.OrderBy}&sortDirection={description.SortDirection}&{description.BaseQuery}{description.BaseTypeQuery}");
                        requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                        requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                        var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                        responseMessage2.EnsureSuccessStatusCode();

                        var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                        var searchResults2 = JsonConvert.DeserializeObject<SearchResults>(jsonString2);
                        // Written starting at skip. Failures are dropped, so the slots stay empty
                        // and can be requested again on a later read.
                        contentItems.SetRange(skip, searchResults2.Results.Select(w => this.vodService.Search.GetSearchResultItem(w, tenant.Features.Contains(Feature.Watchlist))));
                    }
                    catch
                    {
                    }
                });

                // Ready to return. Pages after the first load only when the list is read.
                content.ContentItems = contentItems;

                return content;
            }
            catch (Exception exception)
            {
                // Every failure inside the try, including a failed status, reaches the caller as a
                // ServiceException built from the exception.
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Runs a search narrowed by the user's filter choices on top of the filter's BaseQuery. A
        /// non-paged filter gets one fully filled list, and a paged one gets a lazy list with a
        /// total count that loads later items 24 at a time.
        /// </summary>
        public async Task<LazyList<IContentItem>> FilterAsync(ContentFilter filter)
        {
            var tenant = await this.vodService.GetTenantAsync();
            var accessToken = await this.vodService.Authentication.GetAccessTokenAsync();
            // Used only to compute skip for later pages.
            var take = 24;
            try
            {
                // Gathers the user's choices as parameters that each start with "&". With nothing
                // chosen it stays empty.
                var filterQuery = string.Empty;
                // Filters are appended after BaseQuery, which already holds the take and fixed
                // criteria. The parameters are repeated once per selected category or genre.
                if (filter.Categories.Any())
                {
                    filterQuery += string.Concat(filter.Categories.Select(c => "&categoryIds=" + c.Id));
                }

                if (filter.Genres.Any())
                {
                    filterQuery += string.Concat(filter.Genres.Select(c => "&genreIds=" + c.Id));
                }

                // Languages are single choices. A null choice adds nothing, and the parameter
                // carries the language's Id.
                if (filter.AudioLanguage != null)
                {
                    filterQuery += "&audioLanguageId=" + filter.AudioLanguage.Id;
                }

                if (filter.AudioDescriptionLanguage != null)
                {
                    filterQuery += "&audioDescriptionLanguageId=" + filter.AudioDescriptionLanguage.Id;
                }

                if (filter.SubtitleLanguage != null)
                {
                    filterQuery += "&subtitleLanguageId=" + filter.SubtitleLanguage.Id;
                }

                if (filter.ClosedCaptionLanguage != null)
                {
                    filterQuery += "&closedCaptionLanguageId=" + filter.ClosedCaptionLanguage.Id;
                }

                // An age recommendation is chosen as one range, so both bounds are always sent
                // together.
                if (filter.AgeRecommendation != null)
                {
                    filterQuery += string.Format("&minimumAgeRecommendation={0}&maximumAgeRecommendation={1}", filter.AgeRecommendation.Minimum, filter.AgeRecommendation.Maximum);
                }

                // The two age rating bounds are separate, so either one may be sent alone.
                if (filter.MinimumAgeRating != null)
                {
                    filterQuery += string.Format("&minimumAgeRating={0}", filter.MinimumAgeRating);
                }

                if (filter.MaximumAgeRating != null)
                {
                    filterQuery += string.Format("&maximumAgeRating={0}", filter.MaximumAgeRating);
                }

                // A single production country, sent by its Id when chosen.
                if (filter.ProductionCountry != null)
                {
                    filterQuery += "&productionCountryId=" + filter.ProductionCountry.Id;
                }

                // A date range sends both years. For example, a range from 1990 to 1999 gives
                // "&startYear=1990&endYear=1999".
                if (filter.Date != null)
                {
                    filterQuery += string.Format("&startYear={0}&endYear={1}", filter.Date.StartYear, filter.Date.EndYear);
                }

                // Holds either the chosen types or the base kinds, never both.
                var typeQuery = string.Empty;
                // Types the user selects replace the base kinds completely. With no selection, the
                // kinds from the page definition apply.
                if (filter.Types.Any())
                {
                    // Kinds are written in a fixed order, whatever order the selection has. Types
                    // outside the six listed add nothing.
                    if (filter.Types.Contains(ContentType.Movie))
                    {
                        typeQuery += "&kinds=Movie";
                    }

                    if (filter.Types.Contains(ContentType.Series))
                    {
                        typeQuery += "&kinds=Series";
                    }

                    if (filter.Types.Contains(ContentType.Season))
                    {
                        typeQuery += "&kinds=Season";
                    }

                    if (filter.Types.Contains(ContentType.Episode))
                    {
                        typeQuery += "&kinds=Episode";
                    }

                    if (filter.Types.Contains(ContentType.Collection))
                    {
                        typeQuery += "&kinds=Collection";
                    }

                    if (filter.Types.Contains(ContentType.Person))
                    {
                        typeQuery += "&kinds=Person";
                    }
                }
                else
                {
                    // BaseTypeQuery already starts with "&" when it is not empty, so it fits in
                    // the same place as the built kinds.
                    typeQuery = filter.BaseTypeQuery;
                }

                // Stays empty unless the user picked an order.
                var orderQuery = string.Empty;
                // No selected order sends no order parameters. BaseQuery then carries the original
                // order, as set up by the filter providers.
                if (filter.Order.HasValue)
                {
                    // A ContentOrder without a case here, such as Good, leaves orderQuery empty.
                    switch (filter.Order.Value)
                    {
                        case ContentOrder.New:
                            // The sort direction here is the Models.Tenant SortDirection, named in
                            // full. The SortDirection alias at the top of the file refers to the
                            // Search one.
                            orderQuery = string.Format("&orderBy={0}&sortDirection={1}", SearchResultProperty.ActiveSinceDateTime, PrileFen.App.Common.Services.Vod.Models.Tenant.SortDirection.Descending);
                            break;
                        case ContentOrder.Trending:
                            orderQuery = string.Format("&orderBy={0}&sortDirection={1}", SearchResultProperty.ImpressionScore, PrileFen.App.Common.Services.Vod.Models.Tenant.SortDirection.Descending);
                            break;
                        case ContentOrder.Ascending:
                            orderQuery = string.Format("&orderBy={0}&sortDirection={1}", SearchResultProperty.Title, PrileFen.App.Common.Services.Vod.Models.Tenant.SortDirection.Ascending);
                            break;
                        case ContentOrder.Descending:
                            orderQuery = string.Format("&orderBy={0}&sortDirection={1}", SearchResultProperty.Title, PrileFen.App.Common.Services.Vod.Models.Tenant.SortDirection.Descending);
                            break;
                    }
                }

                // Facets are not requested again. The filter keeps the choices from the first
                // load.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, this.vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/search?" + filter.BaseQuery + typeQuery + filterQuery + orderQuery + (filter.IsPaginationEnabled ? "&totalCount=true" : string.Empty));
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                var responseMessage = await this.vodService.HttpClient.SendAsync(requestMessage);
                // A failed status throws with its code, and the catch wraps it once more.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                var jsonString = await responseMessage.Content.ReadAsStringAsync();
                // The first response supplies the items and, for paged filters, the total count.
                var searchResults = JsonConvert.DeserializeObject<SearchResults>(jsonString);

                // A non-paged result arrives complete in this one response.
                if (!filter.IsPaginationEnabled)
                {
                    // The callback does nothing rather than being null, because every slot is
                    // filled at once.
                    return new LazyList<IContentItem>(
                        searchResults.Results.Count(),
                        _ => { },
                        searchResults.Results.Select(s => this.vodService.Search.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))).ToList());
                }

                // Declared before the list so that the list's callback can capture it. It is
                // assigned before the list is returned.
                ActionBlock<int> loadItems = null;
                // TotalCount requires the &totalCount=true that the paged request above adds.
                var contentItems = new LazyList<IContentItem>(
                    searchResults.TotalCount.Value,
                    index => loadItems.Post(index),
                    searchResults.Results.Select(s => this.vodService.Search.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))));

                loadItems = new ActionBlock<int>(async index =>
                {
                    // Out-of-range and filled indexes return at once. Posts for one page queue up
                    // here, and only the first of them sends a request.
                    if (index < 0 || index >= contentItems.Count || contentItems[index] != null)
                    {
                        return;
                    }

                    try
                    {
                        // Each page request fetches its own token.
                        var accessToken2 = await this.vodService.Authentication.GetAccessTokenAsync();
                        // The page size is fixed at 24 here. For paged filters the BaseQuery is
                        // built with take=24, so an index such as 30 maps to skip 24.
                        var skip = take * (int)Math.Floor(1.0 * index / take);
                        // Repeats every parameter of the first request except the total count.
                        // Skip goes last, after the filter and order parameters.
                        var requestMessage2 = new HttpRequestMessage(HttpMethod.Get, $"{this.vodService.Configuration.TenantApiUri}/{tenant.Id}/search?{filter.BaseQuery}{typeQuery}{filterQuery}{orderQuery}&skip={skip}");
                        requestMessage2.Headers.Authorization = new AuthenticationHeaderValue(await this.vodService.Storage.GetValueAsync<string>("TokenType"), accessToken2);
                        requestMessage2.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(this.vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
                        var responseMessage2 = await this.vodService.HttpClient.SendAsync(requestMessage2);
                        responseMessage2.EnsureSuccessStatusCode();

                        var jsonString2 = await responseMessage2.Content.ReadAsStringAsync();
                        var searchResults2 = JsonConvert.DeserializeObject<SearchResults>(jsonString2);
                        // Fills the page starting at skip. A failure leaves those slots empty, so
                        // a later read can post them again.
                        contentItems.SetRange(skip, searchResults2.Results.Select(s => this.vodService.Search.GetSearchResultItem(s, tenant.Features.Contains(Feature.Watchlist))));
                    }
                    catch
                    {
                    }
                });

                // Only the first page is present when the list is returned. The rest load as they
                // are read.
                return contentItems;
            }
            catch (Exception exception)
            {
                // Failures in the first request, the parsing or the list setup come back as a
                // ServiceException.
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        /// Builds the show-all description for one genre of a genres part. It sorts by title
        /// ascending, pages by 24, and limits the kinds to the tenant's movies and series. On
        /// clients other than television apps it adds facets for every dimension except genre.
        /// </summary>
        private ContentDescription GetContentDescription(Tenant tenant, string id)
        {
            // The page size, used both inside BaseQuery and as Take, so skip values in
            // GetContentAsync line up with each page.
            var take = 24;
            var typeQuery = string.Empty;
            // The kinds follow the content the tenant offers, which is movies and/or series. If it
            // offers neither, no kinds parameter is sent.
            if (tenant.Content.Contains(ContentKind.Movies))
            {
                // A tenant that offers both gives "&kinds=Movie&kinds=Series", with the enum names
                // written into the query.
                typeQuery += string.Format("&kinds={0}", SearchResultItemKind.Movie);
            }

            if (tenant.Content.Contains(ContentKind.Series))
            {
                typeQuery += string.Format("&kinds={0}", SearchResultItemKind.Series);
            }

            var query = string.Empty;
            // The genre is fixed by the id, so no genre facet is requested below.
            query += "&genreIds=" + id;
            // For example, a genre id g1 gives "take=24&genreIds=g1".
            var baseQuery = string.Format("take={0}{1}", take, query);

            // Stays empty for television clients, so their content request asks for no facets.
            var facetsQuery = string.Empty;
            // Facets are requested only where filtering exists, so television clients get none.
            if (this.vodService.Options.ClientKind != ClientKind.TelevisionApp)
            {
                // The kind facet is always included here, because the filter built in
                // GetContentAsync reads Facets.Kinds.
                facetsQuery += string.Format("&facets={0}", FacetKind.Kind);
                facetsQuery += string.Format("&facets={0}", FacetKind.Category);
                facetsQuery += string.Format("&facets={0}", FacetKind.AudioLanguage);
                facetsQuery += string.Format("&facets={0}", FacetKind.AudioDescriptionLanguage);
                facetsQuery += string.Format("&facets={0}", FacetKind.SubtitleLanguage);
                facetsQuery += string.Format("&facets={0}", FacetKind.ClosedCaptionLanguage);
                facetsQuery += string.Format("&facets={0}", FacetKind.AgeRecommendation);
                facetsQuery += string.Format("&facets={0}", FacetKind.AgeRating);
                facetsQuery += string.Format("&facets={0}", FacetKind.ProductionCountry);
                facetsQuery += string.Format("&facets={0}", FacetKind.Date);
            }

            // Pagination is on, so GetContentAsync asks for a total count and loads pages by Take.
            // The sort matches ContentOrder.Ascending, so the filter shows that order as selected.
            return new ContentDescription
            {
                BaseQuery = baseQuery,
                BaseTypeQuery = typeQuery,
                FacetsQuery = facetsQuery,
                OrderBy = SearchResultProperty.Title,
                SortDirection = SortDirection.Ascending,
                Take = take,
                IsPaginationEnabled = true,
            };
        }
    }
}
