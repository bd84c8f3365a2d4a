namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Kinds of item a search can return; Undefined is the zero default.
    /// </summary>
    enum SearchResultItemKind
    {
        Undefined,
        Movie,
        Series,
        Season,
        Episode,
        Collection,
        ConcertVideo,
        MusicTrackVideo,
        InteractiveMusicTrackVideo,
        BonusVideo
    }
}
