/*
 * Search result whose Kind is fixed to Episode, with the matching Episode in its Episode property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class EpisodeSearchResultItem : SearchResultItem
    {
        public override SearchResultItemKind Kind => SearchResultItemKind.Episode;

        public Episode Episode { get; set; }
    }
}
