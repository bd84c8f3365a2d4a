/*
 * Carries only the new user name for a user-name change.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    internal class UserNameUpdate
    {
        public string NewUserName { get; set; }
    }
}
