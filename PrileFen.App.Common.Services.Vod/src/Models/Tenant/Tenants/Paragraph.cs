/*
 * Paragraph made of a heading and its content; AboutUs holds a sequence of these.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Paragraph
    {
        public string Heading { get; set; }
        public string Content { get; set; }
    }
}
