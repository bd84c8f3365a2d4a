/*
 * Abstract base of watchlist items; subtypes fix Kind, which names their payload.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal abstract class WatchlistItem
    {
        public abstract WatchlistItemKind Kind { get; }
    }
}
