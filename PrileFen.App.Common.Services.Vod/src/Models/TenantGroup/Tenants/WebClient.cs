namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.Tenants
{
    /// <summary>
    /// Web client settings of a tenant, holding only its domain.
    /// </summary>
    class WebClient
    {
        public string Domain { get; set; }
    }
}
