/*
 * Video state of kind GeoBlocked, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class GeoBlockedVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.GeoBlocked;
    }
}
