namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// Layout for search results; Undefined is the zero default.
    /// </summary>
    enum SearchResultDisplayMode
    {
        Undefined,
        Grid,
        Row
    }
}
