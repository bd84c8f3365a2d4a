/*
 * Search result whose Kind is fixed to Movie, with the matching Movie in its Movie property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class MovieSearchResultItem : SearchResultItem
    {
        public override SearchResultItemKind Kind => SearchResultItemKind.Movie;

        public Movie Movie { get; set; }
    }
}
