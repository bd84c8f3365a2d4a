/*
 * Search result whose Kind is fixed to Season, with the matching Season in its Season property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Seasons;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class SeasonSearchResultItem : SearchResultItem
    {
        public override SearchResultItemKind Kind => SearchResultItemKind.Season;

        public Season Season { get; set; }
    }
}
