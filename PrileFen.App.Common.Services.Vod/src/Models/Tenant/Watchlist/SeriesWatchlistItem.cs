/*
 * Watchlist item whose Kind is fixed to Series, wrapping the Series.Series on the watchlist.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Series;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal class SeriesWatchlistItem : WatchlistItem
    {
        public override WatchlistItemKind Kind => WatchlistItemKind.Series;

        public Series.Series Series { get; set; }
    }
}
