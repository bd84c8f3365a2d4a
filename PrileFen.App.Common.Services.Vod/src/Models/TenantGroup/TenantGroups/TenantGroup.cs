/*
 * Tenant group with id, display name, logo and highlight color.
 */
namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.TenantGroups
{
    class TenantGroup
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public Logo Logo { get; set; }

        public string HighlightColor { get; set; }
    }
}
