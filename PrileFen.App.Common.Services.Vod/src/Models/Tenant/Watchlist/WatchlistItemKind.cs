namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    /// <summary>
    /// Item kinds a tenant watchlist can hold; Movie is the default value.
    /// </summary>
    enum WatchlistItemKind
    {
        Movie,
        Series,
        Collection
    }
}
