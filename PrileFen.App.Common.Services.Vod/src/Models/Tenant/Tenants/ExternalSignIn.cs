/*
 * External sign-in option: a provider key, display name and information text, with no credential
 * kinds.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class ExternalSignIn
    {
        public string Provider { get; set; }
        public string DisplayName { get; set; }
        public string Information { get; set; }
    }
}
