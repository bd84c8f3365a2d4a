/*
 * Local account details: the user name and its UserNameKind, flags saying whether the name or the
 * password may be changed, and whether the name is verified.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    internal class LocalAccount
    {
        public UserNameKind UserNameKind { get; set; }
        public string UserName { get; set; }
        public bool CanChangeUserName { get; set; }
        public bool CanChangePassword { get; set; }
        public bool IsUserNameVerified { get; set; }
    }
}
