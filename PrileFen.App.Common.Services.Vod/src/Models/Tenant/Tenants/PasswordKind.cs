namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    /// <summary>
    /// Tenant-side credential kinds, with the same members and order as the public PasswordKind.
    /// </summary>
    enum PasswordKind
    {
        Password,
        Pin
    }
}
