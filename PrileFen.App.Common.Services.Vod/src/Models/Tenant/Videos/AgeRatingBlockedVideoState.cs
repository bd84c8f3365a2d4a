/*
 * Video state of kind AgeRatingBlocked, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class AgeRatingBlockedVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.AgeRatingBlocked;
    }
}
