/*
 * Client settings of a tenant; only the web client is modelled, through Web.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Clients
    {
        public WebClient Web { get; set; }
    }
}
