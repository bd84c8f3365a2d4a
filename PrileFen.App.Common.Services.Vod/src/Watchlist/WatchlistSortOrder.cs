namespace PrileFen.App.Common.Services.Vod.Watchlist
{
    /// <summary>
    /// Sort keys for the watchlist: title or most recently added.
    /// </summary>
    public enum WatchlistSortOrder
    {
        Title,
        RecentlyAdded
    }
}
