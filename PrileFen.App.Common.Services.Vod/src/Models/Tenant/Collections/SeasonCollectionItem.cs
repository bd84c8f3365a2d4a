/*
 * Collection item of kind Season that wraps a single Season from the seasons models.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Seasons;

    class SeasonCollectionItem : CollectionItem
    {
        public override CollectionItemKind Kind =>
            CollectionItemKind.Season;

        public Season Season { get; set; }
    }
}
