/*
 * Contact form submission with name, email address and message, plus the SendToTenantGroup flag.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class ContactForm
    {
        public bool SendToTenantGroup { get; set; }

        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Message { get; set; }
    }
}
