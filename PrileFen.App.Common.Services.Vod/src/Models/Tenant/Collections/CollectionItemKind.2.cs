/*
 * Kinds of entry a tenant collection can hold, including nested collections.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    enum CollectionItemKind
    {
        Movie,
        Series,
        Collection,
        Episode,
        Season
    }
}
