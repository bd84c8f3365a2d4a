/*
 * Tenant group logo: dark and light URIs, a full-size flag and a left extension color.
 */
namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.TenantGroups
{
    class Logo
    {
        public string DarkUri { get; set; }

        public string LightUri { get; set; }

        public bool IsFullSize { get; set; }

        public string LeftExtensionColor { get; set; }
    }
}
