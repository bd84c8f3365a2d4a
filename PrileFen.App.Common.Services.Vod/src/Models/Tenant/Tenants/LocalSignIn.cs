/*
 * Local sign-in option: display name, information text and UserNameKind, but no PasswordKind,
 * unlike DelegatedSignIn.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class LocalSignIn
    {
        public string DisplayName { get; set; }
        public string Information { get; set; }
        public UserNameKind UserNameKind { get; set; }
    }
}
