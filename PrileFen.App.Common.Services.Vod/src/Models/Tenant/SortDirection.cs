namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    /// <summary>
    /// Sort direction for tenant queries; Ascending is the default value.
    /// </summary>
    enum SortDirection
    {
        Ascending,
        Descending
    }
}
