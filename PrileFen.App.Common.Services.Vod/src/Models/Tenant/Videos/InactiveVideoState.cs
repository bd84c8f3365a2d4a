/*
 * Video state of kind Inactive, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class InactiveVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.Inactive;
    }
}
