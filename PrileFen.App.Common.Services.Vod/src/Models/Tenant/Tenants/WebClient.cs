/*
 * Domain and parent domain of the web client, both as plain strings.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class WebClient
    {
        public string Domain { get; set; }
        public string ParentDomain { get; set; }
    }
}
