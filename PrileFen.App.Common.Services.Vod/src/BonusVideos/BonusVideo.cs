/*
 * Carries one bonus video's display data to callers, who can read it but cannot set it outside
 * this assembly.
 */
namespace PrileFen.App.Common.Services.Vod.BonusVideos
{
    public class BonusVideo
    {
        public string Id { get; internal set; }
        public string Title { get; internal set; }
        public JpegImage ThumbnailImage { get; internal set; }
        public bool IsPinRequired { get; internal set; }
    }
}
