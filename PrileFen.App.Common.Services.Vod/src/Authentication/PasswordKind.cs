/*
 * Kinds of secret a user signs in with: a full password or a PIN.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum PasswordKind
    {
        Password,
        Pin
    }
}
