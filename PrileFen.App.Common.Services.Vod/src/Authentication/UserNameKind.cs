/*
 * Forms a user's login identifier may take, from a user name to a card number.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum UserNameKind
    {
        UserName,
        EmailAddress,
        IdNumber,
        CardNumber
    }
}
