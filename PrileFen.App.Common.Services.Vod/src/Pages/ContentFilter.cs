/*
 * Holds the filter state for browsing content. Each criterion a caller can choose (order, types,
 * categories, genres, languages, age, production country, date) sits beside an Available
 * collection that lists the options on offer. Only the assembly can set those collections. Every
 * collection starts as an empty list rather than null, so callers can enumerate it without a null
 * check. Order and the two age-rating bounds are nullable values, where null means no choice is
 * made.
 */
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Categories;
using PrileFen.App.Common.Services.Vod.Geography;
using PrileFen.App.Common.Services.Vod.Genres;

namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class ContentFilter
    {
        /// <summary>
        /// The query strings and pagination flag are internal, so only the assembly sees or sets
        /// them. Callers work with the public criteria below.
        /// </summary>
        internal string BaseTypeQuery { get; set; }
        internal string BaseQuery { get; set; }
        internal bool IsPaginationEnabled { get; set; }
        public ContentOrder? Order { get; set; }
        public Language AudioLanguage { get; set; }
        public Language AudioDescriptionLanguage { get; set; }
        public Language SubtitleLanguage { get; set; }
        public Language ClosedCaptionLanguage { get; set; }
        /// <summary>
        /// Each Available collection has an internal setter. Callers read the offered options from
        /// it and set the matching selection property, such as Types for AvailableTypes or
        /// Categories for AvailableCategories.
        /// </summary>
        public IEnumerable<ContentOrder> AvailableOrders { get; internal set; } = new List<ContentOrder>();
        public IEnumerable<ContentType> AvailableTypes { get; internal set; } = new List<ContentType>();
        public IEnumerable<ContentType> Types { get; set; } = new List<ContentType>();
        public IEnumerable<Category> AvailableCategories { get; internal set; } = new List<Category>();
        public IEnumerable<Category> Categories { get; set; } = new List<Category>();
        public IEnumerable<PrileFen.App.Common.Services.Vod.Genres.Genre> AvailableGenres { get; internal set; } = new List<PrileFen.App.Common.Services.Vod.Genres.Genre>();
        public IEnumerable<PrileFen.App.Common.Services.Vod.Genres.Genre> Genres { get; set; } = new List<PrileFen.App.Common.Services.Vod.Genres.Genre>();
        public IEnumerable<Language> AvailableAudioLanguages { get; internal set; } = new List<Language>();
        public IEnumerable<Language> AvailableAudioDescriptionLanguages { get; internal set; } = new List<Language>();
        public IEnumerable<Language> AvailableSubtitleLanguages { get; internal set; } = new List<Language>();
        public IEnumerable<Language> AvailableClosedCaptionLanguages { get; internal set; } = new List<Language>();
        public AgeRecommendationRange AgeRecommendation { get; set; }
        public IEnumerable<AgeRecommendationRange> AvailableAgeRecommendations { get; internal set; } = new List<AgeRecommendationRange>();
        /// <summary>
        /// This is a single range rather than a list. The nullable MinimumAgeRating and
        /// MaximumAgeRating below hold the chosen bounds, and null leaves a bound unset.
        /// </summary>
        public AgeRatingRange AvailableAgeRating { get; internal set; }
        public int? MinimumAgeRating { get; set; }
        public int? MaximumAgeRating { get; set; }
        public Country ProductionCountry { get; set; }
        public IEnumerable<Country> AvailableProductionCountries { get; internal set; } = new List<Country>();
        public DateRange Date { get; set; }
        public IEnumerable<DateRange> AvailableDates { get; internal set; } = new List<DateRange>();
    }
}
