/*
 * Target of kind Url holding a raw Url in place of an Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class UrlTarget : Target
    {
        public override TargetKind Kind => TargetKind.Url;

        public string Url { get; set; }
    }
}
