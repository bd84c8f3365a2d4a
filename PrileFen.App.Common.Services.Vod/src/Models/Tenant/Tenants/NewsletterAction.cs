/*
 * Carries the email address that a newsletter action applies to.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class NewsletterAction
    {
        public string EmailAddress { get; set; }
    }
}
