using PrileFen.App.Common.Services.Vod.AgeRatings;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Represents a single movie.
    /// </summary>
    public class Movie : Video
    {
        /// <summary>
        /// Unlike Episode, a movie carries its own ratings, awards and trailer state rather than
        /// getting them from a season.
        /// </summary>
        public string WebClientUri { get; internal set; }
        public string Title { get; internal set; }
        public string OriginalTitle { get; internal set; }
        public string Synopsis { get; internal set; }
        /// <summary>
        /// ReleaseYear is nullable, so null means the year is not known and is different from any
        /// real year.
        /// </summary>
        public int? ReleaseYear { get; internal set; }

        /// <summary>
        /// AgeRatings holds every rating, while PrimaryAgeRating picks out the single one to show
        /// first.
        /// </summary>
        public IEnumerable<AgeRating> AgeRatings { get; internal set; }

        /// <summary>
        /// Gets the primary age rating of this movie.
        /// </summary>
        public AgeRating PrimaryAgeRating { get; internal set; }

        /// <summary>
        /// Gets the minimum age in years that is recommended for
        /// watching this movie.
        /// </summary>
        public int? AgeRecommendation { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this movie has a trailer.
        /// </summary>
        public bool? HasTrailer { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this movie's trailer is
        /// available for playing now.
        /// </summary>
        public bool? IsTrailerActive { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the trailer requires a parental
        /// control PIN to watch.
        /// </summary>
        public bool? IsTrailerPinRequired { get; internal set; }

        /// <summary>
        /// Gets a list of bonus videos contained within the movie as returned by the API.
        /// </summary>
        public IEnumerable<BonusVideo> BonusVideos { get; set; }

        /// <summary>
        /// Each of these lists is an IEnumerable with an internal setter, so callers can read it
        /// but cannot assign a new one.
        /// </summary>
        public IEnumerable<string> FurtherTitles { get; internal set; }
        public IEnumerable<string> Awards { get; internal set; }
        public IEnumerable<string> Ratings { get; internal set; }
        public IEnumerable<string> OriginalLanguages { get; internal set; }
        public IEnumerable<string> ProductionCountries { get; internal set; }
    }
}
