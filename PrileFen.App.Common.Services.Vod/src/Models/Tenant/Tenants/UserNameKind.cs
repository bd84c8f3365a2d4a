namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    /// <summary>
    /// Tenant-side login identifier kinds, matching the public UserNameKind member for member.
    /// </summary>
    enum UserNameKind
    {
        UserName,
        EmailAddress,
        IdNumber,
        CardNumber
    }
}
