namespace PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching
{
    /// <summary>
    /// Continue-watching entry kinds; Undefined is the zero default.
    /// </summary>
    enum ContinueWatchingItemKind
    {
        Undefined,
        Movie,
        Series
    }
}
