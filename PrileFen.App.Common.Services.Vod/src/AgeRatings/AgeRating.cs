namespace PrileFen.App.Common.Services.Vod.AgeRatings
{
    /// <summary>
    /// Describes an age rating of a multimedial item.
    /// </summary>
    public class AgeRating
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the content warnings.
        /// </summary>
        /// <value>The content warnings.</value>
        public string ContentWarnings { get; internal set; }
    }
}
