namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// Page part of kind Watchlist, with no settings of its own.
    /// </summary>
    class WatchlistPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.Watchlist;
    }
}
