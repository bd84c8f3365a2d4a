/*
 * Outcomes a browser-based sign-in can end with; Success is the default value.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum BrowserBasedSignInResult
    {
        Success,
        Aborted,
        Failure,
        InvalidIpAddress,
        AcceptTermsAndConditions
    }
}
