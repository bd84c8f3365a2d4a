/*
 * Maps tenant API movie and episode payloads into Movie and Episode objects, loads them with
 * watchlist state, a web address, further links and suggestions, and asks for playback addresses.
 * Mapping runs GetMovie or GetEpisode, then SetVideo for the shared members, then SetVideoState;
 * the title, rating, trailer and bonus video helpers are also used by the seasons service. Every
 * read goes through GetAsync, which builds an authenticated GET tagged with the current language.
 * Address requests go through GetVideoUriResultAsync, which also turns a 403 with a known reason
 * into a failed result. Loaders first get the tenant from VodService and wrap failures in a
 * ServiceException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileFen.App.Common.Services.Vod.AgeRatings;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Persons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MA = PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;
using MB = PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos;
using MR = PrileFen.App.Common.Services.Vod.Models.Tenant.AgeRatings;
using MT = PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers;
using MV = PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Maps movie and episode payloads to videos, loads a movie or an episode with its details and
    /// asks for the stream addresses of videos, trailers and bonus videos.
    /// </summary>
    public class VideosService
    {
        private readonly VodService vodService;

        internal VideosService(VodService vodService)
        {
            this.vodService = vodService;
        }

        #region Converters

        /// <summary>
        /// Joins the non-blank parts of a title with " · "; null when no part is left.
        /// </summary>
        internal static string JoinTitles(params string[] parts)
        {
            // Null and whitespace-only parts are dropped so no stray separators appear; for
            // example (null, "Season 2", "Pilot") gives "Season 2 · Pilot".
            var nonBlankParts = parts.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();

            return nonBlankParts.Any() ? string.Join(" · ", nonBlankParts) : null;
        }

        /// <summary>
        /// A missing rating list maps to null rather than to an empty list.
        /// </summary>
        internal IEnumerable<AgeRating> GetAgeRatings(IEnumerable<MR::AgeRating> ageRatings)
        {
            return ageRatings?.Select(a => vodService.AgeRatings.GetAgeRating(a)).ToList();
        }

        /// <summary>
        /// The most restrictive rating, i.e. the one with the highest minimum age; null without
        /// ratings.
        /// </summary>
        internal AgeRating GetPrimaryAgeRating(IEnumerable<MR::AgeRating> ageRatings)
        {
            // With ratings of minimum age 6, 12 and 16 the 16 one is chosen; on a tie the sort is
            // stable, so the first one listed wins.
            var ageRating = ageRatings?.OrderByDescending(a => a.MinimumAge).FirstOrDefault();

            return ageRating != null ? vodService.AgeRatings.GetAgeRating(ageRating) : null;
        }

        /// <summary>
        /// A missing or unavailable trailer state counts as no trailer.
        /// </summary>
        internal bool HasTrailer(MT::TrailerState trailerState) =>
            trailerState != null && trailerState.Kind != MT::TrailerStateKind.Unavailable;

        /// <summary>
        /// Only the active state subtype counts, so a state that HasTrailer accepts can still be
        /// inactive.
        /// </summary>
        internal bool IsTrailerActive(MT::TrailerState trailerState) =>
            trailerState is MT::ActiveTrailerState;

        /// <summary>
        /// Comparing with true turns a missing flag, and any state that is not active, into false.
        /// </summary>
        internal bool IsTrailerPinRequired(MT::TrailerState trailerState) =>
            (trailerState as MT::ActiveTrailerState)?.IsPinRequired == true;

        /// <summary>
        /// Only bonus videos that can be played are listed; a missing list gives an empty one.
        /// </summary>
        internal IEnumerable<BonusVideo> GetBonusVideos(IEnumerable<MB::BonusVideo> bonusVideos)
        {
            // The cast in the selector cannot fail because the filter has already kept only active
            // states.
            return (bonusVideos ?? Enumerable.Empty<MB::BonusVideo>())
                .Where(b => b.State is MB::ActiveBonusVideoState)
                .Select(b => new BonusVideo
                {
                    Id = b.Id,
                    Title = b.Title,
                    ThumbnailImage = vodService.Artworks.GetThumbnailImage(b.ArtworkUris),
                    IsPinRequired = ((MB::ActiveBonusVideoState)b.State).IsPinRequired == true,
                })
                .ToList();
        }

        /// <summary>
        /// Any value outside the three known ones, including null, maps to null, which leaves the
        /// resolution out of the format text.
        /// </summary>
        private Resolution? GetResolution(MV::Resolution? resolution)
        {
            switch (resolution)
            {
                case MV::Resolution.StandardDefinition:
                    return Resolution.StandardDefinition;
                case MV::Resolution.HighDefinition:
                    return Resolution.HighDefinition;
                case MV::Resolution.UltraHighDefinition:
                    return Resolution.UltraHighDefinition;
            }

            return null;
        }

        /// <summary>
        /// Joins the known parts with "  |  ", e.g. "2019  |  Drama/Comedy  |  France  |  95
        /// Minutes"; null when nothing is known.
        /// </summary>
        private string GetMetadataSummary(int? releaseYear, IEnumerable<string> genres, IEnumerable<string> productionCountries, TimeSpan? runtime)
        {
            // Parts are added in a fixed order: year, genres joined with "/", countries joined
            // with ", ", then the runtime.
            var metadata = new List<string>();

            if (releaseYear != null)
                metadata.Add(releaseYear.ToString());
            if (genres != null && genres.Any())
                metadata.Add(string.Join("/", genres));
            if (productionCountries != null && productionCountries.Any())
                metadata.Add(string.Join(", ", productionCountries));
            // A zero or negative runtime is left out rather than shown.
            if (runtime != null && runtime.Value > TimeSpan.Zero)
                metadata.Add(vodService.Localization.GetEstimatedRuntime(runtime.Value));

            return metadata.Any() ? string.Join("  |  ", metadata) : null;
        }

        /// <summary>
        /// Fills the members movies and episodes share. The artwork lists are tried in order, so
        /// an episode falls back to the artworks of its season and series.
        /// </summary>
        private void SetVideo(Video result, MV::Video video, params IEnumerable<MA::ArtworkUri>[] artworkUris)
        {
            // A missing participant list becomes empty, so the director and actor lists below are
            // empty rather than null.
            var participants = (video.Participants ?? Enumerable.Empty<Models.Tenant.Persons.Participant>())
                .Select(p => vodService.Persons.GetParticipant(p))
                .ToList();
            var directors = participants.Where(p => p.Kind == ParticipantKind.Director).Select(p => p.Person).ToList();
            var actors = participants.Where(p => p.Kind == ParticipantKind.Actor).Select(p => p.Person).ToList();

            result.Id = video.Id;
            // The runtime is sent in seconds.
            result.Runtime = TimeSpan.FromSeconds(video.Runtime);
            result.Resolution = GetResolution(video.Resolution);

            var format = new List<string>();
            // The format text is the localized resolution, then the aspect ratio as "X:Y", joined
            // with ", "; with neither, Format is null.
            if (result.Resolution != null)
                format.Add(vodService.Localization.GetResolution(result.Resolution.Value));
            if (video.AspectRatio != null)
                format.Add(vodService.Localization.GetDouble(video.AspectRatio.X, 2) + ":" + vodService.Localization.GetDouble(video.AspectRatio.Y, 2));
            result.Format = format.Any() ? string.Join(", ", format) : null;

            // A missing language list stays null rather than empty.
            result.AudioLanguages = video.AudioLanguages?.Select(l => l.Name).ToList();
            result.SubtitleLanguages = video.SubtitleLanguages?.Select(l => l.Name).ToList();
            result.AudioDescriptionLanguages = video.AudioDescriptionLanguages?.Select(l => l.Name).ToList();
            result.ClosedCaptionLanguages = video.ClosedCaptionLanguages?.Select(l => l.Name).ToList();

            // Directors are the primary participants and actors the secondary ones; a kind without
            // people stays null.
            result.Participants = participants;
            result.PrimaryParticipantsKind = directors.Any() ? ParticipantKind.Director : null;
            result.PrimaryParticipants = directors.Any() ? directors : null;
            result.SecondaryParticipantsKind = actors.Any() ? ParticipantKind.Actor : null;
            result.SecondaryParticipants = actors.Any() ? actors : null;

            // The getters receive all lists in order; for an episode the season and series entries
            // may be null.
            result.ThumbnailImage = vodService.Artworks.GetThumbnailImage(artworkUris);
            result.TeaserImage = vodService.Artworks.GetTeaserImage(artworkUris);
            result.PortraitCoverImage = vodService.Artworks.GetPortraitCoverImage(artworkUris);
            result.LandscapeCoverImage = vodService.Artworks.GetLandscapeCoverImage(artworkUris);
            result.BackgroundImage = vodService.Artworks.GetBackgroundImage(artworkUris);
            result.VideoUri = vodService.Artworks.GetVideoUri(artworkUris);
            result.PlaybackProgress = video.PlaybackProgress;

            // The state is applied last, because it resets IsActive and IsPinRequired on the
            // result.
            SetVideoState(result, video.State);
        }

        /// <summary>
        /// Only active videos and active rentals can be played. A rental has started once it has
        /// an expiry; other states only tell why the video cannot be played.
        /// </summary>
        private void SetVideoState(Video result, MV::VideoState videoState)
        {
            // The reset means a null state, which matches no case, leaves the video not playable
            // and without state text.
            result.IsActive = false;
            result.IsPinRequired = false;

            // The last case matches any non-null state the earlier cases did not take, so more
            // specific cases must stay above it.
            switch (videoState)
            {
                case MV::ActiveVideoState activeVideoState:
                    result.IsActive = true;
                    // Comparing with true treats a missing PIN flag as no PIN.
                    result.IsPinRequired = activeVideoState.IsPinRequired == true;

                    break;
                case MV::ActiveRentalVideoState activeRentalVideoState:
                    result.IsActive = true;
                    result.IsPinRequired = activeRentalVideoState.IsPinRequired;
                    // Without an expiry the rental is active but has not started, and gets no
                    // active text or indicator.
                    result.HasRentalStarted = activeRentalVideoState.RentalExpirationDateTime != null;

                    if (activeRentalVideoState.RentalExpirationDateTime != null)
                    {
                        // Both sides are UTC, so the remaining time does not depend on the
                        // device's time zone; it is taken once, at mapping time, and does not
                        // update later.
                        var timeSpan = vodService.Localization.GetTimeSpan(activeRentalVideoState.RentalExpirationDateTime.Value.ToUniversalTime() - DateTime.UtcNow);

                        result.ActiveInformation = vodService.Localization.Get("Services:Vod:VideoState:ActiveRental").Replace("{TimeSpan}", timeSpan);
                        // The indicator's title is the whole sentence and its subtitle only the
                        // remaining time.
                        result.Indicator = new TextIndicator { Title = result.ActiveInformation, Subtitle = timeSpan };
                    }

                    break;
                case MV::UpcomingVideoState upcomingVideoState:
                    // The start is shown as local date and time in the title, and as a local date
                    // alone in the subtitle.
                    result.ActiveInformation = vodService.Localization.Get("Services:Vod:VideoState:Upcoming").Replace("{DateTime}", vodService.Localization.GetLocalDateAndTime(upcomingVideoState.ActiveFromDateTime));
                    result.Indicator = new TextIndicator { Title = result.ActiveInformation, Subtitle = vodService.Localization.GetDate(upcomingVideoState.ActiveFromDateTime.ToLocalTime()) };

                    break;
                case MV::VideoState otherVideoState:
                    // The localization key is built from the kind's name, so each such kind needs
                    // its own entry.
                    result.ActiveInformation = vodService.Localization.Get($"Services:Vod:VideoState:{otherVideoState.Kind}");

                    break;
            }
        }

        internal Movie GetMovie(MV::Movie movie)
        {
            // Genres default to an empty list so the Take(1) below works; production countries
            // stay null when missing.
            var genres = movie.Genres?.Select(g => g.Name).ToList() ?? new List<string>();
            var productionCountries = movie.ProductionCountries?.Select(c => c.Name).ToList();

            var result = new Movie
            {
                Title = movie.Title,
                OriginalTitle = movie.OriginalTitle,
                Synopsis = movie.Synopsis,
                ReleaseYear = movie.ReleaseDate?.Year,
                AgeRatings = GetAgeRatings(movie.AgeRatings),
                PrimaryAgeRating = GetPrimaryAgeRating(movie.AgeRatings),
                AgeRecommendation = movie.AgeRecommendation,
                HasTrailer = HasTrailer(movie.TrailerState),
                IsTrailerActive = IsTrailerActive(movie.TrailerState),
                IsTrailerPinRequired = IsTrailerPinRequired(movie.TrailerState),
                BonusVideos = GetBonusVideos(movie.BonusVideos),
                FurtherTitles = movie.FurtherTitles,
                Awards = movie.Awards?.ToList() ?? new List<string>(),
                Ratings = movie.Ratings,
                OriginalLanguages = movie.OriginalLanguages?.Select(l => l.Name).ToList(),
                ProductionCountries = productionCountries,
                FullTitle = movie.Title,
                ShortTitle = movie.Title,
                Teaser = movie.Teaser,
                Summary = movie.Synopsis,
            };

            // SetVideo runs after the initializer and sets Runtime, which the metadata summaries
            // below rely on, so this order must hold.
            SetVideo(result, movie, movie.ArtworkUris);

            result.MetadataSummary = GetMetadataSummary(result.ReleaseYear, genres, productionCountries, result.Runtime);
            result.FullMetadataSummary = result.MetadataSummary;
            // The short summary keeps only the year and the first genre, for example "2019  |
            // Drama".
            result.ShortMetadataSummary = GetMetadataSummary(result.ReleaseYear, genres.Take(1), null, null);

            return result;
        }

        /// <summary>
        /// The season, with its series, comes from the episode's back reference; the number titles
        /// read "Episode 3" and the like.
        /// </summary>
        internal Episode GetEpisode(MV::Episode episode)
        {
            // The season is built through the seasons service, which also builds its series, so
            // titles and summaries below can reach the series.
            var season = episode.Season != null ? vodService.Seasons.GetSeason(episode.Season) : null;
            // If the localized text were "Episode {EpisodeNumber}", episode number 3 would give
            // "Episode 3".
            var episodeNumberTitle = vodService.Localization.Get("Services:Vod:EpisodeNumberTitle").Replace("{EpisodeNumber}", episode.EpisodeNumber.ToString());
            var titleOrEpisodeNumberTitle = !string.IsNullOrWhiteSpace(episode.Title) ? episode.Title : episodeNumberTitle;
            var productionCountries = episode.ProductionCountries?.Select(c => c.Name).ToList();

            // With series "Dark", season title "Season 1", episode 3 and title "Pilot", the
            // longest joined title is "Dark · Season 1 · Episode 3 · Pilot"; missing parts are
            // dropped by JoinTitles.
            var result = new Episode
            {
                Title = episode.Title,
                EpisodeNumber = episode.EpisodeNumber,
                EpisodeNumberTitle = episodeNumberTitle,
                TitleOrEpisodeNumberTitle = titleOrEpisodeNumberTitle,
                TitleAndEpisodeNumberTitle = JoinTitles(episodeNumberTitle, episode.Title),
                TitleAndEpisodeNumberTitleAndSeason = JoinTitles(season?.TitleOrSeasonNumberTitle, episodeNumberTitle, episode.Title),
                TitleAndEpisodeNumberTitleAndSeasonAndSeries = JoinTitles(season?.Series?.Title, season?.TitleOrSeasonNumberTitle, episodeNumberTitle, episode.Title),
                Synopsis = episode.Synopsis,
                Season = season,
                ProductionCountries = productionCountries,
                ShortTitle = titleOrEpisodeNumberTitle,
                ShortMetadataSummary = season?.Series?.Title,
                FullMetadataSummary = season?.TitleOrSeasonNumberTitleAndSeries,
                Summary = episode.Synopsis,
            };
            // Set after the initializer because it reuses a value the initializer computed.
            result.FullTitle = result.TitleAndEpisodeNumberTitleAndSeasonAndSeries;

            // Artworks are looked up in the episode, then the season, then the series lists, each
            // of which may be null.
            SetVideo(result, episode, episode.ArtworkUris, episode.Season?.ArtworkUris, episode.Season?.Series?.ArtworkUris);

            // An episode's summary uses the season's release year and no genres.
            result.MetadataSummary = GetMetadataSummary(season?.ReleaseYear, null, productionCountries, result.Runtime);

            return result;
        }

        /// <summary>
        /// The skip markers become TimeSpans, so for example a credits start of 2700 seconds
        /// becomes 45 minutes; a missing marker stays null.
        /// </summary>
        internal SucceededVideoUriResult GetSucceededVideoUriResult(MV::VideoUri videoUri)
        {
            // The skip markers are sent in seconds.
            return new SucceededVideoUriResult
            {
                MpegDashUri = videoUri.MpegDash,
                HlsUri = videoUri.Hls,
                ThumbnailsUri = videoUri.Thumbnails,
                PlaybackProgress = videoUri.PlaybackProgress,
                IntroStart = videoUri.IntroStart != null ? TimeSpan.FromSeconds(videoUri.IntroStart.Value) : null,
                IntroEnd = videoUri.IntroEnd != null ? TimeSpan.FromSeconds(videoUri.IntroEnd.Value) : null,
                CreditsStart = videoUri.CreditsStart != null ? TimeSpan.FromSeconds(videoUri.CreditsStart.Value) : null,
                WidevineLicenseServerUri = videoUri.WidevineLicenseServerUri,
                PlayReadyLicenseServerUri = videoUri.PlayReadyLicenseServerUri,
                FairPlayLicenseServerUri = videoUri.FairPlayLicenseServerUri,
                FairPlayCertificateUri = videoUri.FairPlayCertificateUri,
                ExpirationDateTime = videoUri.ExpirationDateTime,
                VideoSessionId = videoUri.VideoSessionId,
            };
        }

        /// <summary>
        /// Trailers and bonus videos carry only their streams: no DRM, progress or session.
        /// </summary>
        internal SucceededVideoUriResult GetSucceededVideoUriResult(MT::TrailerUri trailerUri)
        {
            // The remaining members of the result keep their defaults.
            return new SucceededVideoUriResult
            {
                MpegDashUri = trailerUri.MpegDash,
                HlsUri = trailerUri.Hls,
                ThumbnailsUri = trailerUri.Thumbnails,
            };
        }

        internal SucceededVideoUriResult GetSucceededVideoUriResult(MB::BonusVideoUri bonusVideoUri)
        {
            return new SucceededVideoUriResult
            {
                MpegDashUri = bonusVideoUri.MpegDash,
                HlsUri = bonusVideoUri.Hls,
                ThumbnailsUri = bonusVideoUri.Thumbnails,
            };
        }

        #endregion

        #region Details

        /// <summary>
        /// Titled links to IMDb, TMDB and filmportal, then the further links, in that order.
        /// </summary>
        private async Task<IEnumerable<Link>> GetFurtherLinksAsync(string imdbUrl, string tmdbUrl, string filmportalUrl, IEnumerable<Models.Tenant.FurtherLink> furtherLinks)
        {
            // Links are resolved one at a time, in order, so the list keeps the order the summary
            // describes.
            var result = new List<Link>();

            if (imdbUrl != null)
                result.Add(new Link { Title = vodService.Localization.Get("Services:Vod:ImdbTitle"), Target = await vodService.GetTargetAsync(imdbUrl).ConfigureAwait(false) });
            if (tmdbUrl != null)
                result.Add(new Link { Title = vodService.Localization.Get("Services:Vod:TmdbTitle"), Target = await vodService.GetTargetAsync(tmdbUrl).ConfigureAwait(false) });
            if (filmportalUrl != null)
                result.Add(new Link { Title = vodService.Localization.Get("Services:Vod:FilmportalTitle"), Target = await vodService.GetTargetAsync(filmportalUrl).ConfigureAwait(false) });

            // A missing further link list adds nothing.
            foreach (var furtherLink in furtherLinks ?? Enumerable.Empty<Models.Tenant.FurtherLink>())
                result.Add(new Link { Title = furtherLink.Title, Target = await vodService.GetTargetAsync(furtherLink.Url).ConfigureAwait(false) });

            return result;
        }

        /// <summary>
        /// Sends one GET to the tenant API. Returns null for 204 No Content, and throws a
        /// ServiceException for any other status that is not a success.
        /// </summary>
        internal async Task<string> GetAsync(Tenant tenant, string path)
        {
            // The access token is fetched first; the token type for the Authorization header is
            // read from storage.
            var accessToken = await vodService.Authentication.GetAccessTokenAsync().ConfigureAwait(false);

            // The address is the tenant API base, the tenant id, then the path, which must start
            // with "/".
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + path);
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType").ConfigureAwait(false), accessToken);
            // The current language is sent in lower case, so "de-DE" becomes "de-de".
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            var responseMessage = await vodService.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);

            // 204 counts as a success, so it passes this check and is handled next.
            if (!responseMessage.IsSuccessStatusCode)
                throw new ServiceException(responseMessage.StatusCode);

            if (responseMessage.StatusCode == HttpStatusCode.NoContent)
                return null;

            return await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Loads a movie with its watchlist state, web address, links and, when the tenant has
        /// them, its suggestions.
        /// </summary>
        public async Task<Movie> GetMovieAsync(string idOrUriId)
        {
            // The tenant is fetched outside the try, so its errors are not wrapped here.
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            try
            {
                var responseModel = JsonConvert.DeserializeObject<MV::Movie>(await GetAsync(tenant, "/movies/" + idOrUriId).ConfigureAwait(false));

                var result = GetMovie(responseModel);

                // Without the watchlist feature only CanChangeWatchlistState is set; the other
                // watchlist members keep their defaults.
                if (tenant.Features.Contains(Feature.Watchlist))
                {
                    result.CanChangeWatchlistState = true;
                    result.IsOnWatchlist = responseModel.IsOnWatchlist;
                    result.IsChangingState = false;
                }
                else
                    result.CanChangeWatchlistState = false;

                // The web address prefers the parent domain and the URI id, falling back to the
                // domain and the plain id.
                result.WebClientUri = "https://" + (tenant.ParentDomain ?? tenant.Domain) + "/movies/" + (!string.IsNullOrWhiteSpace(responseModel.UriId) ? responseModel.UriId : responseModel.Id);
                // The movie supplies all three link addresses and its further links.
                result.FurtherLinks = await GetFurtherLinksAsync(responseModel.ImdbUrl, responseModel.TmdbUrl, responseModel.FilmportalUrl, responseModel.FurtherLinks).ConfigureAwait(false);

                // Suggestions are requested only when the tenant has that feature; otherwise they
                // stay unset.
                if (tenant.Features.Contains(Feature.Suggestions))
                    result.Suggestions = vodService.Suggestions.GetSuggestions(tenant, "/movies/" + result.Id);

                return result;
            }
            catch (Exception e)
            {
                // Any failure in the block, including a ServiceException from GetAsync, is wrapped
                // in a new one.
                throw new ServiceException(e);
            }
        }

        /// <summary>
        /// Loads an episode from the given path with its details. The watchlist state is that of
        /// the series, which is what the watchlist holds. Null when the server has no episode.
        /// </summary>
        private async Task<Episode> GetEpisodeAsync(Tenant tenant, string path)
        {
            try
            {
                var responseContent = await GetAsync(tenant, path).ConfigureAwait(false);

                // A 204 from the server yields a null episode instead of an error.
                if (responseContent == null)
                    return null;

                var responseModel = JsonConvert.DeserializeObject<MV::Episode>(responseContent);
                // The series is read from the raw payload, since its watchlist state and links are
                // not on the mapped episode.
                var series = responseModel.Season?.Series;

                var result = GetEpisode(responseModel);

                // The episode and its series get the same watchlist state; a null series is
                // skipped.
                foreach (var contentItem in new IContentItem[] { result, result.Season?.Series }.Where(c => c != null))
                {
                    if (tenant.Features.Contains(Feature.Watchlist))
                    {
                        contentItem.CanChangeWatchlistState = true;
                        // Without a series in the payload this is null.
                        contentItem.IsOnWatchlist = series?.IsOnWatchlist;
                        contentItem.IsChangingState = false;
                    }
                    else
                        contentItem.CanChangeWatchlistState = false;
                }

                result.WebClientUri = "https://" + (tenant.ParentDomain ?? tenant.Domain) + "/episodes/" + (!string.IsNullOrWhiteSpace(responseModel.UriId) ? responseModel.UriId : responseModel.Id);
                // The IMDb address falls back from the episode to the series; TMDB and further
                // links come only from the series, and no filmportal link is given.
                result.FurtherLinks = await GetFurtherLinksAsync(responseModel.ImdbUrl ?? series?.ImdbUrl, series?.TmdbUrl, null, series?.FurtherLinks).ConfigureAwait(false);

                if (tenant.Features.Contains(Feature.Suggestions))
                    result.Suggestions = vodService.Suggestions.GetSuggestions(tenant, "/episodes/" + result.Id);

                return result;
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }
        }

        public async Task<Episode> GetEpisodeAsync(string idOrUriId)
        {
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            // Both ids and URI ids are passed through to the path unchanged.
            return await GetEpisodeAsync(tenant, "/episodes/" + idOrUriId).ConfigureAwait(false);
        }

        /// <summary>
        /// The first episode of the season that was not watched to the end, else its first one.
        /// </summary>
        public async Task<Episode> GetCurrentEpisodeBySeasonAsync(string seasonIdOrUriId)
        {
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            // Returns null when the server answers 204.
            return await GetEpisodeAsync(tenant, "/seasons/" + seasonIdOrUriId + "/current-episode").ConfigureAwait(false);
        }

        /// <summary>
        /// The episode of the series to go on with: the one started last, else the one after the
        /// last finished one, else the first one.
        /// </summary>
        public async Task<Episode> GetCurrentEpisodeBySeriesAsync(string seriesIdOrUriId)
        {
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            // The server picks the episode; this only forms the path.
            return await GetEpisodeAsync(tenant, "/series/" + seriesIdOrUriId + "/current-episode").ConfigureAwait(false);
        }

        /// <summary>
        /// The episode after the given one, also across seasons; null after the last episode.
        /// </summary>
        public async Task<Episode> GetNextEpisodeBySeriesAsync(string seriesId, string episodeId)
        {
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            // Returns null after the last episode because the server answers 204 there.
            return await GetEpisodeAsync(tenant, "/series/" + seriesId + "/episodes/" + episodeId + "/next").ConfigureAwait(false);
        }

        #endregion

        #region Video URIs

        /// <summary>
        /// Asks for the stream addresses at the given path, with the PIN when one is given. A 403
        /// names its reason in the body, which becomes a FailedVideoUriResult; any other failure
        /// throws a ServiceException.
        /// </summary>
        internal async Task<VideoUriResult> GetVideoUriResultAsync<T>(string path, string pin, Func<T, SucceededVideoUriResult> getSucceededVideoUriResult)
        {
            // The tenant and token are fetched outside the try, so their failures reach the caller
            // unwrapped.
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);
            var accessToken = await vodService.Authentication.GetAccessTokenAsync().ConfigureAwait(false);

            // The PIN is escaped and appended only when not empty; a PIN of "1234" adds
            // "?pin=1234".
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + path + (!string.IsNullOrEmpty(pin) ? "?pin=" + Uri.EscapeDataString(pin) : string.Empty));
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType").ConfigureAwait(false), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);
                // The body is read before any status check so a 403 can be inspected for its
                // reason.
                var responseContent = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Enum.TryParse is case-sensitive here, so a 403 without a reason, or with one
                // that is not a known name, falls through to the status check below and throws.
                if (responseMessage.StatusCode == HttpStatusCode.Forbidden
                    && Enum.TryParse(JsonConvert.DeserializeObject<JObject>(responseContent)?.Value<string>("reason"), out FailedVideoUriResultReason reason))
                {
                    return new FailedVideoUriResult { Reason = reason };
                }

                if (!responseMessage.IsSuccessStatusCode)
                    throw new ServiceException(responseMessage.StatusCode);

                // The body is deserialized into T and handed to the mapper the caller chose.
                return getSucceededVideoUriResult(JsonConvert.DeserializeObject<T>(responseContent));
            }
            catch (Exception e)
            {
                // Any failure, including the ServiceException thrown just above, is wrapped in a
                // new ServiceException.
                throw new ServiceException(e);
            }
        }

        /// <summary>
        /// The type argument picks the full video overload, which keeps DRM, progress, markers and
        /// the session id.
        /// </summary>
        public Task<VideoUriResult> GetMovieUriAsync(string movieId, string pin) =>
            GetVideoUriResultAsync<MV::VideoUri>("/movies/" + movieId + "/video-uri", pin, GetSucceededVideoUriResult);

        public Task<VideoUriResult> GetMovieTrailerUriAsync(string movieId, string pin) =>
            GetVideoUriResultAsync<MT::TrailerUri>("/movies/" + movieId + "/trailer-uri", pin, GetSucceededVideoUriResult);

        public Task<VideoUriResult> GetMovieBonusVideoUriAsync(string movieId, string bonusVideoId, string pin) =>
            GetVideoUriResultAsync<MB::BonusVideoUri>("/movies/" + movieId + "/bonus-videos/" + bonusVideoId + "/video-uri", pin, GetSucceededVideoUriResult);

        /// <summary>
        /// Episodes use the same full video mapping as movies.
        /// </summary>
        public Task<VideoUriResult> GetEpisodeUriAsync(string episodeId, string pin) =>
            GetVideoUriResultAsync<MV::VideoUri>("/episodes/" + episodeId + "/video-uri", pin, GetSucceededVideoUriResult);

        #endregion
    }
}
