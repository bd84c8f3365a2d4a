/*
 * Result of a user name change, which fails when the name is already taken.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum UserNameUpdateResult
    {
        Success,
        UserNameAlreadyInUse
    }
}
