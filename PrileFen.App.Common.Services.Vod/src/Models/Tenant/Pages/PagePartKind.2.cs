namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// Kinds of building block a tenant page is assembled from.
    /// </summary>
    enum PagePartKind
    {
        SearchResult,
        Heading,
        InfoBox,
        Banner,
        Genres,
        Watchlist,
        ContinueWatching,
        Video
    }
}
