/*
 * Result of a password change, which fails when the old password is rejected.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum PasswordUpdateResult
    {
        Success,
        OldPasswordInvalid
    }
}
