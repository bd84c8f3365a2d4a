namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// One value per PagePart subclass, eight in all, with Undefined as the zero default.
    /// </summary>
    enum PagePartKind
    {
        Undefined,
        Banner,
        ContinueWatching,
        Genres,
        Heading,
        InfoBox,
        SearchResult,
        Video,
        Watchlist
    }
}
