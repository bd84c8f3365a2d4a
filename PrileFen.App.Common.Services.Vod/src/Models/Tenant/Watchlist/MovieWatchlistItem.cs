/*
 * Watchlist item whose Kind is fixed to Movie, wrapping the Movie on the watchlist.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal class MovieWatchlistItem : WatchlistItem
    {
        public override WatchlistItemKind Kind => WatchlistItemKind.Movie;

        public Movie Movie { get; set; }
    }
}
