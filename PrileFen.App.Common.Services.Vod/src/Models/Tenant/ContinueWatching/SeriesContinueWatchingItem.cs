/*
 * Continue-watching entry of kind Series; it holds an Episode, not a Series object.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

    class SeriesContinueWatchingItem : ContinueWatchingItem
    {
        public override ContinueWatchingItemKind Kind =>
            ContinueWatchingItemKind.Series;

        public Episode Episode { get; set; }
    }
}
