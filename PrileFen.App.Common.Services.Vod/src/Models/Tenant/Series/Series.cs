/*
 * Series-level metadata: original, display and further titles, synopsis and teaser, IMDb and TMDB
 * links, further links, original languages, artwork, genres, categories and awards. A Season
 * points back to its Series, but a Series holds no list of its seasons or episodes. IsOnWatchlist
 * is a nullable bool, so a missing value reads null rather than false.
 */
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Categories;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Genres;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Series
{
    internal class Series
    {
        public string Id { get; set; }

        public string OriginalTitle { get; set; }
        public string Title { get; set; }
        public string Synopsis { get; set; }
        public string Teaser { get; set; }

        public string ImdbUrl { get; set; }
        public string TmdbUrl { get; set; }

        public IEnumerable<string> FurtherTitles { get; set; }

        public IEnumerable<FurtherLink> FurtherLinks { get; set; }

        public IEnumerable<Language> OriginalLanguages { get; set; }

        public IEnumerable<ArtworkUri> ArtworkUris { get; set; }

        public IEnumerable<Genre> Genres { get; set; }
        public IEnumerable<Category> Categories { get; set; }

        public IEnumerable<string> Awards { get; set; }

        public bool? IsOnWatchlist { get; set; }
    }
}
