/*
 * Page part for a video: callers can read its Uri, Title, Content and ShowMoreTarget, but only
 * code in this assembly can set them.
 */
using System;

namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class VideoPagePart : PagePart
    {
        public string Uri { get; internal set; }

        public string Title { get; internal set; }
        public string Content { get; internal set; }

        public Target ShowMoreTarget { get; internal set; }
    }
}
