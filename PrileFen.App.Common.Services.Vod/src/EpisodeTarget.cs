namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="EpisodeTarget"/> represents a navigation target that leads to a episode.
    /// </summary>
    public class EpisodeTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the episode.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}
