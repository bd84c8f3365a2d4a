/*
 * Search result of kind Collection wrapping a Collection; Kind lets a holder of a SearchResultItem
 * tell which payload property to read.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Collections;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class CollectionSearchResultItem : SearchResultItem
    {
        public override SearchResultItemKind Kind => SearchResultItemKind.Collection;

        public Collection Collection { get; set; }
    }
}
