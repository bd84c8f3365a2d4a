namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    /// <summary>
    /// One value per collection item subclass, with Undefined as the zero default.
    /// </summary>
    enum CollectionItemKind
    {
        Undefined,
        Collection,
        Movie,
        Series,
        Season,
        Episode
    }
}
