using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a JPEG image provided in different size variants.
    /// </summary>
    public class JpegImage
    {
        /// <summary>
        /// Gets the image URIs.
        /// </summary>
        public IEnumerable<ImageUri> Uris { get; internal set; }

        /// <summary>
        /// Gets the focal point.
        /// </summary>
        /// <remarks>
        /// This property is needed when the image is to be cropped.
        /// If not, it is allowed to resize the image and to let the corners of the image touch the screen edges. Should this not be possible then
        /// it would be best to transition to a graphical style where the need for cropping does not exist.
        /// </remarks>
        public FocalPoint FocalPoint { get; internal set; }

        /// <summary>
        /// Gets potential credits.
        /// </summary>
        public string Credits { get; internal set; }

        /// <summary>
        /// Gets the overlay image.
        /// </summary>
        public SvgImage OverlayImage { get; internal set; }
    }
}
