/*
 * Logo with dark and light image URIs, an IsFullSize flag and a LeftExtensionColor string; Tenant
 * holds a primary and a secondary one.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Logo
    {
        public string DarkUri { get; set; }
        public string LightUri { get; set; }

        public bool IsFullSize { get; set; }

        public string LeftExtensionColor { get; set; }
    }
}
