/*
 * Sign-in delegated to a named Provider, with display text and the UserNameKind and PasswordKind
 * it expects; ExternalSignIn has neither kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class DelegatedSignIn
    {
        public string Provider { get; set; }
        public string DisplayName { get; set; }
        public string Information { get; set; }
        public UserNameKind UserNameKind { get; set; }
        public PasswordKind PasswordKind { get; set; }
    }
}
