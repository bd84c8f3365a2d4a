/*
 * Outcomes of a sign-in without a browser, including a locked account.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum BrowserlessSignInResult
    {
        Success,
        Failure,
        Locked,
        AcceptTermsAndConditions
    }
}
