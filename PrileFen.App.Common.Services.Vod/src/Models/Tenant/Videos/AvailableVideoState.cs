/*
 * Video state of kind Available, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class AvailableVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.Available;
    }
}
