/*
 * Collection item of kind Episode that wraps a single Episode from the videos models.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

    class EpisodeCollectionItem : CollectionItem
    {
        public override CollectionItemKind Kind =>
            CollectionItemKind.Episode;

        public Episode Episode { get; set; }
    }
}
