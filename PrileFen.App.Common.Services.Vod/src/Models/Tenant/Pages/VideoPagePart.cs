/*
 * Video page part: video URI, background color, title, content text, and a target for showing
 * more.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    class VideoPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.Video;

        public string Uri { get; set; }

        public string BackgroundColor { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public Target ShowMoreTarget { get; set; }
    }
}
