/*
 * Facet values returned with search results, describing how the result set may be narrowed. Most
 * facets are lists: result kinds, categories, genres, four separate language lists for audio,
 * audio description, subtitles and closed captions, age-recommendation bands, production countries
 * and year ranges. AgeRating is the exception, a single range rather than a list. Nothing here
 * initialises the lists, so any of them reads null when never set.
 */
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Categories;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Genres;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class Facets
    {
        public IEnumerable<SearchResultItemKind> Kinds { get; set; }

        public IEnumerable<Category> Categories { get; set; }
        public IEnumerable<Genre> Genres { get; set; }

        public IEnumerable<Language> AudioLanguages { get; set; }
        public IEnumerable<Language> AudioDescriptionLanguages { get; set; }
        public IEnumerable<Language> SubtitleLanguages { get; set; }
        public IEnumerable<Language> ClosedCaptionLanguages { get; set; }

        public IEnumerable<AgeRecommendationFacet> AgeRecommendations { get; set; }

        public IEnumerable<Country> ProductionCountries { get; set; }

        public IEnumerable<DateFacet> Dates { get; set; }

        public AgeRatingRange AgeRating { get; set; }
    }
}
