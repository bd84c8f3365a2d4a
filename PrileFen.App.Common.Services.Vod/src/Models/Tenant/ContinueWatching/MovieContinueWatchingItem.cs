/*
 * Continue-watching entry of kind Movie that wraps the Movie it refers to.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

    class MovieContinueWatchingItem : ContinueWatchingItem
    {
        public override ContinueWatchingItemKind Kind =>
            ContinueWatchingItemKind.Movie;

        public Movie Movie { get; set; }
    }
}
