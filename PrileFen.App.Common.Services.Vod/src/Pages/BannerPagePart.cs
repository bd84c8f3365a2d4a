/*
 * A banner page part: a navigation target, large, medium and small JPEG images each paired with an
 * aspect ratio, a title, body text and nullable alignments for that text.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class BannerPagePart : PagePart
    {
        public Target Target { get; internal set; }

        public JpegImage LargeBannerImage { get; internal set; }
        /// <summary>
        /// Unlike the images, the aspect ratios have public setters, so code outside the assembly
        /// can change them.
        /// </summary>
        public double LargeBannerImageAspectRatio { get; set; }

        public JpegImage MediumBannerImage { get; internal set; }
        public double MediumBannerImageAspectRatio { get; set; }

        public JpegImage SmallBannerImage { get; internal set; }
        public double SmallBannerImageAspectRatio { get; set; }

        public string Title { get; internal set; }

        public string Content { get; internal set; }

        public HorizontalTextAlignment? HorizontalContentAlignment { get; internal set; }

        public VerticalTextAlignment? VerticalContentAlignment { get; internal set; }
    }
}
