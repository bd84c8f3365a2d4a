/*
 * Newsletter identified by Id, with title, description and disclaimer text.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Newsletter
    {
        public string Id { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        public string Disclaimer { get; set; }
    }
}
