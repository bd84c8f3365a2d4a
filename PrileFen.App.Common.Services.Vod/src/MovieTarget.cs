namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="MovieTarget"/> represents a navigation target that leads to a movie.
    /// </summary>
    public class MovieTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the movie.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}
