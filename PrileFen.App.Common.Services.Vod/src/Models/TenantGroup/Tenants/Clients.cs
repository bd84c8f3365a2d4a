/*
 * Client settings of a tenant; only a web client is held.
 */
namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.Tenants
{
    class Clients
    {
        public WebClient Web { get; set; }
    }
}
