/*
 * Contact information text together with the TenantGroup it belongs to, written fully qualified.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.TenantGroups;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Contact
    {
        public string Information { get; set; }

        public TenantGroups.TenantGroup TenantGroup { get; set; }
    }
}
