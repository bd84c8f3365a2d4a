namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    /// <summary>
    /// Abstract base for collection entries; each subclass fixes Kind.
    /// </summary>
    abstract class CollectionItem
    {
        public abstract CollectionItemKind Kind { get; }
    }
}
