namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes an SVG image.
    /// </summary>
    public class SvgImage
    {
        /// <summary>
        /// Gets the URI.
        /// </summary>
        public string Uri { get; internal set; }
    }
}
