/*
 * Collection item of kind Movie that wraps a single Movie from the videos models.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

    class MovieCollectionItem : CollectionItem
    {
        public override CollectionItemKind Kind =>
            CollectionItemKind.Movie;

        public Movie Movie { get; set; }
    }
}
