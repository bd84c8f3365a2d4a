/*
 * Tenant group described only by the DisplayName shown for it.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.TenantGroups
{
    internal class TenantGroup
    {
        public string DisplayName { get; set; }
    }
}
