/*
 * Sign-in data for a tenant group: an information text and the tenants offered.
 */
namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.TenantGroups
{
    using System.Collections.Generic;

    using PrileFen.App.Common.Services.Vod.Models.TenantGroup.Tenants;

    class SignIn
    {
        public string Information { get; set; }

        public IEnumerable<Tenant> Tenants { get; set; }
    }
}
