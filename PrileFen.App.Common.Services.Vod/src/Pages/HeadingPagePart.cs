/*
 * A page part with heading text, its horizontal alignment and a size. Unlike the banner's
 * alignments, these are not nullable.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class HeadingPagePart : PagePart
    {
        public string Heading { get; internal set; }

        public HorizontalTextAlignment HeadingTextAlignment { get; internal set; }

        public HeadingSize HeadingSize { get; internal set; }
    }
}
