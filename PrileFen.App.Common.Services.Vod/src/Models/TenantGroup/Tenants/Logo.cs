namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.Tenants
{
    /// <summary>
    /// Tenant logo with the same fields as the tenant group Logo.
    /// </summary>
    class Logo
    {
        public string DarkUri { get; set; }

        public string LightUri { get; set; }

        public bool IsFullSize { get; set; }

        public string LeftExtensionColor { get; set; }
    }
}
