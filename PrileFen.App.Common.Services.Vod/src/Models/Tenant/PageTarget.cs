/*
 * Target subtype whose Kind is fixed to Page, carrying the page's Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class PageTarget : Target
    {
        public override TargetKind Kind => TargetKind.Page;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
