namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Sort order; Ascending is the zero default.
    /// </summary>
    enum SortDirection
    {
        Ascending,
        Descending
    }
}
