/*
 * Watchlist item whose Kind is fixed to Collection, wrapping the Collection on the watchlist.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Collections;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal class CollectionWatchlistItem : WatchlistItem
    {
        public override WatchlistItemKind Kind => WatchlistItemKind.Collection;

        public Collection Collection { get; set; }
    }
}
