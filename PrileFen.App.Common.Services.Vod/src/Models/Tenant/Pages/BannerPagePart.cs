/*
 * Banner page part with images in three sizes, each with its own overlay, plus title, content,
 * optional alignments and a target.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.AspectRatios;

    class BannerPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.Banner;

        /// <summary>
        /// Each size pairs a BannerUri image set with a separate overlay URI string.
        /// </summary>
        public BannerUri LargeImageUri { get; set; }

        public string LargeOverlayUri { get; set; }

        public BannerUri MediumImageUri { get; set; }

        public string MediumOverlayUri { get; set; }

        public BannerUri SmallImageUri { get; set; }

        public string SmallOverlayUri { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Nullable, so an unset alignment stays null rather than falling back to Left or Top, the
        /// zero values.
        /// </summary>
        public HorizontalTextAlignment? HorizontalContentAlignment { get; set; }

        public VerticalTextAlignment? VerticalContentAlignment { get; set; }

        public Target Target { get; set; }
    }

    /// <summary>
    /// Image URIs for one banner size at three resolutions, along with the aspect ratio of that
    /// image.
    /// </summary>
    class BannerUri
    {
        public string Resolution2160 { get; set; }

        public string Resolution1080 { get; set; }

        public string Resolution720 { get; set; }

        public AspectRatio AspectRatio { get; set; }
    }
}
