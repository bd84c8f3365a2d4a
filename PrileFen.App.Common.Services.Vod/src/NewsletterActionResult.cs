namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Result of a newsletter action, which fails when the email address is refused.
    /// </summary>
    public enum NewsletterActionResult
    {
        Success,
        EmailAddressNotAccepted
    }
}
