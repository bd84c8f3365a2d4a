/*
 * Collection item of kind Series that wraps a single Series from the series models.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Series;

    class SeriesCollectionItem : CollectionItem
    {
        public override CollectionItemKind Kind =>
            CollectionItemKind.Series;

        public Series Series { get; set; }
    }
}
