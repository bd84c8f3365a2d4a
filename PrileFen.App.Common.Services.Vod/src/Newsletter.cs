namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a newsletter.
    /// </summary>
    public class Newsletter
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the disclaimer.
        /// </summary>
        public string Disclaimer { get; internal set; }
    }
}
