using System;
using System.Collections.Generic;
using System.Linq;
namespace PrileFen.App.Common.Services.Vod.Series
{
    #region Public API
    /// <summary>
    /// Service that we can use to retrieve series data from the VOD server.
    /// As it is only meaningful to access series data through the other vod
    /// services we only have a reference to the <see cref="VodService"/> but do not create
    /// ourselves as a service within the service pool. The <see cref="VodService"/> provides
    /// information about the current content tenant and about the Vod server being reached at and
    /// here we need this information in order to be able to answer requests concerning series.
    /// </summary>
    public class SeriesService
    {
        #region Data

        /// <summary>
        /// Service that this service is associated with.
        /// </summary>
        private readonly VodService vodService;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new INSTANCE OF THIS CLASS providing it with the <see cref="VodService"/> it should be associated
        /// with.
        /// </summary>
        /// <param name="vodService">
        /// The <see cref="VodService"/> the service should be created for.
        /// </param>
        internal SeriesService(VodService vodService)
        {
            // All artwork lookups and the client kind come from this service, so it must be set
            // before any conversion runs.
            this.vodService = vodService;
        }
        #endregion

        #region Conversion

        /// <summary>
        /// Convert the information on a <see cref="Series"/> from the data structure the retrieval library
        /// has specified for API communication to the structure the application and the application framework
        /// require in the view models.
        /// </summary>
        /// <param name="series">
        /// The series rertirved from the Vod server through the retrieval lobrary to be converted.
        /// </param>
        /// <returns>
        /// The series in the application framework format.
        /// </returns>
        internal Series GetSeries
            (Models.Tenant.Series.Series series)
        {
            // Stays null rather than empty when the server sends no languages, and the null is
            // passed through to the result.
            var originalLanguages = default(IEnumerable<String>);
            if (series.OriginalLanguages != null)
            {
                originalLanguages = series.OriginalLanguages
                    .Select(l => l.Name)
                    .ToList();
            }

            var genres = default(IEnumerable<string>);
            if (series.Genres != null)
            {
                genres = series.Genres.Select(g => g.Name).ToList();
            }

            var shortGenreString = default(string);
            var fullGenreString = default(string);
            // Both summaries stay null when the series has no genres or an empty genre list, so
            // views must cope with a missing metadata summary.
            if (genres != null && genres.Any())
            {
                // Ordering by a fresh Guid per element shuffles the genres, so the short summary
                // is one genre picked at random and can differ on every conversion of the same
                // series.
                shortGenreString = genres.OrderBy(_ => Guid.NewGuid().ToString())
                    .FirstOrDefault();
                // The genres are shuffled again independently, so the two genres joined here need
                // not include the one chosen for the short summary. With three genres, for
                // example, it might yield "Drama/Comedy" while the short summary is "Thriller";
                // with a single genre both summaries are that genre alone.
                fullGenreString = string.Join("/",
                    genres.OrderBy(_ => Guid.NewGuid().ToString())
                    .Take(2));
            }

            var awards = new List<string>();
            if (series.Awards != null)
            {
                // The copy is made before any shuffling, so the server model's award sequence is
                // never reordered.
                awards = series.Awards.ToList();

                // Only television clients get the awards in random order; every other client keeps
                // the order the server sent.
                if (vodService.Options.ClientKind == ClientKind.TelevisionApp)
                {
                    awards = awards.OrderBy(_ => Guid.NewGuid().ToString())
                        .ToList();
                }
            }

            // The series title fills both the full and the short title, and the synopsis fills the
            // summary. A series has no runtime or indicator, so these are always null.
            var result
                = new Series()
                {
                    Id = series.Id,
                    OriginalTitle = series.OriginalTitle,
                    Title = series.Title,
                    Synopsis = series.Synopsis,
                    FurtherTitles = series.FurtherTitles,
                    OriginalLanguages = originalLanguages,
                    BackgroundImage = vodService.Artworks.GetBackgroundImage(series.ArtworkUris),
                    Awards = awards,
                    FullTitle = series.Title,
                    ShortTitle = series.Title,
                    FullMetadataSummary = fullGenreString,
                    ShortMetadataSummary = shortGenreString,
                    Teaser = series.Teaser,
                    Summary = series.Synopsis,
                    Runtime = null,
                    Indicator = null,
                    ThumbnailImage = vodService.Artworks.GetThumbnailImage(series.ArtworkUris),
                    TeaserImage = vodService.Artworks.GetTeaserImage(series.ArtworkUris),
                    PortraitCoverImage = vodService.Artworks.GetPortraitCoverImage(series.ArtworkUris),
                    LandscapeCoverImage = vodService.Artworks.GetLandscapeCoverImage(series.ArtworkUris),
                    VideoUri = vodService.Artworks.GetVideoUri(series.ArtworkUris)
                };

            return result;
        }

        #endregion
    }

    #endregion
}
