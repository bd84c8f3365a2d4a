/*
 * Movie video: adds to the Video base its titles, synopsis and teaser, release date, age ratings
 * and age recommendation, trailer state, bonus videos, IMDb, TMDB and Filmportal links, further
 * titles, awards, further links, ratings, original languages, genres, categories, production
 * countries and watchlist flag. Unlike Episode it stands alone, with no Season or Series link. The
 * nullable ReleaseDate, AgeRecommendation and IsOnWatchlist keep a missing value apart from a
 * default date, an age of 0 or false. TrailerState holds one TrailerState subtype whose Kind tells
 * which, and Ratings are plain strings separate from the structured AgeRatings.
 */
using System;
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Models.Tenant.AgeRatings;
using PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Categories;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Genres;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class Movie : Video
    {
        public override VideoKind Kind => VideoKind.Movie;

        public string Title { get; set; }
        public string OriginalTitle { get; set; }

        public string Synopsis { get; set; }
        public string Teaser { get; set; }

        public DateTime? ReleaseDate { get; set; }

        public IEnumerable<AgeRating> AgeRatings { get; set; }

        public int? AgeRecommendation { get; set; }

        public TrailerState TrailerState { get; set; }
        public IEnumerable<BonusVideo> BonusVideos { get; set; }

        public string ImdbUrl { get; set; }
        public string TmdbUrl { get; set; }
        public string FilmportalUrl { get; set; }

        public IEnumerable<string> FurtherTitles { get; set; }

        public IEnumerable<string> Awards { get; set; }
        public IEnumerable<FurtherLink> FurtherLinks { get; set; }
        public IEnumerable<string> Ratings { get; set; }

        public IEnumerable<Language> OriginalLanguages { get; set; }

        public IEnumerable<Genre> Genres { get; set; }
        public IEnumerable<Category> Categories { get; set; }

        public IEnumerable<Country> ProductionCountries { get; set; }

        public bool? IsOnWatchlist { get; set; }
    }
}
