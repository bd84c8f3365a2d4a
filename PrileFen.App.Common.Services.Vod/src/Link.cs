namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a navigation link.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets the navigation target.
        /// </summary>
        public Target Target { get; internal set; }
    }
}
