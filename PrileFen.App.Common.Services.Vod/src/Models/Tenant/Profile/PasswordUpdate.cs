/*
 * Carries the old and the new password together for a password change.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    internal class PasswordUpdate
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
