/*
 * Turns season payloads from the tenant API into Season objects, reusing the request helpers and
 * mapping helpers of the videos service. GetSeason builds the display titles and resolves ratings,
 * trailer flags, bonus videos and artworks, falling back to the series artworks where the season
 * has none. The two loaders fetch JSON through Videos.GetAsync, map each season through GetSeason
 * and wrap any failure in a ServiceException. Trailer and bonus video addresses go through the
 * videos service's shared address request, paired with the matching result mapper.
 */
using Newtonsoft.Json;
using PrileFen.App.Common.Services.Vod.Videos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MB = PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos;
using MS = PrileFen.App.Common.Services.Vod.Models.Tenant.Seasons;
using MT = PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers;
using MV = PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Seasons
{
    /// <summary>
    /// Maps season payloads to seasons, loads a season with its episodes or the seasons of a
    /// series, and asks for the stream addresses of season trailers and bonus videos.
    /// </summary>
    public class SeasonsService
    {
        private readonly VodService vodService;

        internal SeasonsService(VodService vodService)
        {
            this.vodService = vodService;
        }

        #region Converters

        /// <summary>
        /// Builds a season without its episodes. The number title reads "Season 2" and the like,
        /// and stands in for a missing title.
        /// </summary>
        internal Season GetSeason(MS::Season season)
        {
            // Without a series reference, series stays null, so the joined title and both metadata
            // summaries carry no series part.
            var series = season.Series != null ? vodService.Series.GetSeries(season.Series) : null;
            // If the localized text were "Season {SeasonNumber}", season number 2 would give
            // "Season 2".
            var seasonNumberTitle = vodService.Localization.Get("Services:Vod:SeasonNumberTitle").Replace("{SeasonNumber}", season.SeasonNumber.ToString());
            // A title that is only whitespace counts as missing, so the number title is used
            // instead.
            var titleOrSeasonNumberTitle = !string.IsNullOrWhiteSpace(season.Title) ? season.Title : seasonNumberTitle;
            // JoinTitles drops a null series title, so a season without a series gets just its own
            // title; with series "Dark" and no season title this gives "Dark · Season 2".
            var titleOrSeasonNumberTitleAndSeries = VideosService.JoinTitles(series?.Title, titleOrSeasonNumberTitle);

            // Runtime and Indicator are null because a season has neither; the artwork getters
            // receive the season list first and the series list second.
            return new Season
            {
                Id = season.Id,
                Title = season.Title,
                SeasonNumberTitle = seasonNumberTitle,
                TitleOrSeasonNumberTitle = titleOrSeasonNumberTitle,
                TitleOrSeasonNumberTitleAndSeries = titleOrSeasonNumberTitleAndSeries,
                SeasonNumber = season.SeasonNumber,
                Synopsis = season.Synopsis,
                ReleaseYear = season.ReleaseDate?.Year,
                AgeRatings = vodService.Videos.GetAgeRatings(season.AgeRatings),
                PrimaryAgeRating = vodService.Videos.GetPrimaryAgeRating(season.AgeRatings),
                AgeRecommendation = season.AgeRecommendation,
                HasTrailer = vodService.Videos.HasTrailer(season.TrailerState),
                IsTrailerActive = vodService.Videos.IsTrailerActive(season.TrailerState),
                IsTrailerPinRequired = vodService.Videos.IsTrailerPinRequired(season.TrailerState),
                BonusVideos = vodService.Videos.GetBonusVideos(season.BonusVideos),
                Series = series,
                FullTitle = titleOrSeasonNumberTitleAndSeries,
                ShortTitle = titleOrSeasonNumberTitle,
                FullMetadataSummary = series?.Title,
                ShortMetadataSummary = series?.Title,
                Summary = season.Synopsis,
                Runtime = null,
                Indicator = null,
                ThumbnailImage = vodService.Artworks.GetThumbnailImage(season.ArtworkUris, season.Series?.ArtworkUris),
                TeaserImage = vodService.Artworks.GetTeaserImage(season.ArtworkUris, season.Series?.ArtworkUris),
                PortraitCoverImage = vodService.Artworks.GetPortraitCoverImage(season.ArtworkUris, season.Series?.ArtworkUris),
                LandscapeCoverImage = vodService.Artworks.GetLandscapeCoverImage(season.ArtworkUris, season.Series?.ArtworkUris),
                BackgroundImage = vodService.Artworks.GetBackgroundImage(season.ArtworkUris, season.Series?.ArtworkUris),
                VideoUri = vodService.Artworks.GetVideoUri(season.ArtworkUris, season.Series?.ArtworkUris),
            };
        }

        #endregion

        #region Seasons

        /// <summary>
        /// Makes two requests in order: the season, then its episodes by the id it returned, since
        /// the given value may be a URI id. The episodes all point back at the returned season.
        /// </summary>
        public async Task<Season> GetSeasonAsync(string seasonIdOrUriId)
        {
            // The tenant is fetched outside the try blocks, so a failure here reaches the caller
            // unwrapped.
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            // Declared outside the first try so the episode mapping below can hand the raw season
            // to episodes that lack one.
            MS::Season season;
            Season result;

            try
            {
                // The value in the path may be an id or a URI id; the server resolves either.
                season = JsonConvert.DeserializeObject<MS::Season>(await vodService.Videos.GetAsync(tenant, "/seasons/" + seasonIdOrUriId).ConfigureAwait(false));

                result = GetSeason(season);
            }
            catch (Exception e)
            {
                // Any failure, including a ServiceException from GetAsync, is wrapped in a new
                // ServiceException.
                throw new ServiceException(e);
            }

            try
            {
                // The episodes are requested by the season's real id, not by the value the caller
                // passed.
                var episodes = JsonConvert.DeserializeObject<List<MV::Episode>>(await vodService.Videos.GetAsync(tenant, "/seasons/" + result.Id + "/episodes").ConfigureAwait(false));

                // ToList runs the mapping inside the try, so a failure while mapping an episode is
                // wrapped as well; a lazy Select would fail later, outside this catch.
                result.Episodes = episodes.Select(e =>
                {
                    // Episodes listed under their season may leave out the back reference.
                    e.Season ??= season;

                    // GetEpisode builds its own Season from the raw back reference, which is
                    // needed for the episode's joined titles and artwork fallback.
                    var episode = vodService.Videos.GetEpisode(e);
                    // That built Season is then swapped for the returned one, so every episode
                    // shares the same instance, which carries the Episodes list.
                    episode.Season = result;

                    return episode;
                }).ToList();
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }

            return result;
        }

        /// <summary>
        /// The seasons of a series by season number, without their episodes.
        /// </summary>
        public async Task<IEnumerable<Season>> GetSeasonsBySeriesAsync(string seriesId)
        {
            var tenant = await vodService.GetTenantAsync().ConfigureAwait(false);

            try
            {
                // Seasons come in the order the server sends them; no sorting is done here.
                var seasons = JsonConvert.DeserializeObject<List<MS::Season>>(await vodService.Videos.GetAsync(tenant, "/series/" + seriesId + "/seasons").ConfigureAwait(false));

                // ToList keeps the mapping inside the try, so mapping errors are wrapped too.
                return seasons.Select(s => GetSeason(s)).ToList();
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }
        }

        #endregion

        #region Video URIs

        /// <summary>
        /// The generic argument fixes which GetSucceededVideoUriResult overload the method group
        /// binds to: here the trailer one.
        /// </summary>
        public Task<VideoUriResult> GetSeasonTrailerUriAsync(string seasonId, string pin) =>
            vodService.Videos.GetVideoUriResultAsync<MT::TrailerUri>("/seasons/" + seasonId + "/trailer-uri", pin, vodService.Videos.GetSucceededVideoUriResult);

        /// <summary>
        /// The bonus video overload is chosen through the type argument; the bonus video id goes
        /// into the path as given.
        /// </summary>
        public Task<VideoUriResult> GetSeasonBonusVideoUriAsync(string seasonId, string bonusVideoId, string pin) =>
            vodService.Videos.GetVideoUriResultAsync<MB::BonusVideoUri>("/seasons/" + seasonId + "/bonus-videos/" + bonusVideoId + "/video-uri", pin, vodService.Videos.GetSucceededVideoUriResult);

        #endregion
    }
}
