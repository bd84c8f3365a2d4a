/*
 * Abstract base of video states; subtypes fix Kind, the value to switch on.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal abstract class VideoState
    {
        public abstract VideoStateKind Kind { get; }
    }
}
