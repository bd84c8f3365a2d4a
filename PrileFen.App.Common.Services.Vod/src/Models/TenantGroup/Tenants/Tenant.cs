namespace PrileFen.App.Common.Services.Vod.Models.TenantGroup.Tenants
{
    /// <summary>
    /// Tenant with id, display name and category, a logo, and client settings.
    /// </summary>
    class Tenant
    {
        public string Id { get; set; }

        public Clients Clients { get; set; }

        public string DisplayName { get; set; }

        public string DisplayCategory { get; set; }

        public Logo Logo { get; set; }
    }
}
