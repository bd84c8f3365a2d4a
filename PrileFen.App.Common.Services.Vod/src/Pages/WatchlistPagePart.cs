namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Watchlist page part exposing its content items as a LazyList, settable only inside this
    /// assembly.
    /// </summary>
    public class WatchlistPagePart : PagePart
    {
        public LazyList<IContentItem> ContentItems { get; internal set; }
    }
}
