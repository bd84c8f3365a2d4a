/*
 * Abstract base with a protected constructor, so only subclasses can create instances.
 */
namespace PrileFen.App.Common.Services.Vod.Videos
{
    public abstract class VideoUriResult
    {
        protected VideoUriResult()
        {
        }
    }
}
