using PrileFen.App.Common.Services.Vod.Videos;
using MS = PrileFen.App.Common.Services.Vod.Models.Tenant.Seasons;

namespace PrileFen.App.Common.Services.Vod.Seasons
{
    /// <summary>
    /// Maps season payloads to seasons.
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
            var series = season.Series != null ? vodService.Series.GetSeries(season.Series) : null;
            var seasonNumberTitle = vodService.Localization.Get("Services:Vod:SeasonNumberTitle").Replace("{SeasonNumber}", season.SeasonNumber.ToString());
            var titleOrSeasonNumberTitle = !string.IsNullOrWhiteSpace(season.Title) ? season.Title : seasonNumberTitle;
            var titleOrSeasonNumberTitleAndSeries = VideosService.JoinTitles(series?.Title, titleOrSeasonNumberTitle);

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
    }
}
