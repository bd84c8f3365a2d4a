/*
 * Collection item of kind Collection that wraps a nested Collection, so collections can hold
 * collections.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    class CollectionCollectionItem : CollectionItem
    {
        public override CollectionItemKind Kind =>
            CollectionItemKind.Collection;

        public Collection Collection { get; set; }
    }
}
