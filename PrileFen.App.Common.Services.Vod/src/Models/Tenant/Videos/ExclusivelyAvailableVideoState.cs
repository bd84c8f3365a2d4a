/*
 * Video state of kind ExclusivelyAvailable, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class ExclusivelyAvailableVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.ExclusivelyAvailable;
    }
}
