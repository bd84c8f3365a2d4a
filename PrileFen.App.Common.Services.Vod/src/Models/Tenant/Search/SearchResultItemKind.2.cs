namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Kinds of item a tenant search result can refer to.
    /// </summary>
    enum SearchResultItemKind
    {
        Movie,
        Episode,
        Series,
        Collection,
        Season,
        Person
    }
}
