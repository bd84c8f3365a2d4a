namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes an image with specified width and height.
    /// </summary>
    public class ImageUri
    {
        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        public int Width { get; internal set; }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        public int Height { get; internal set; }

        /// <summary>
        /// Gets the URI of the image.
        /// </summary>
        public string Uri { get; internal set; }
    }
}
