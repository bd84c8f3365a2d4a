namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    /// <summary>
    /// Content kinds a tenant offers: movies or series.
    /// </summary>
    enum ContentKind
    {
        Movies,
        Series
    }
}
