namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Property to order search results by; Undefined is the zero value.
    /// </summary>
    enum SearchResultProperty
    {
        Undefined,
        Name,
        Date
    }
}
