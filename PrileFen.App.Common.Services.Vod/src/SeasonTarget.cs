namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="SeasonTarget"/> represents a navigation target that leads to a season.
    /// </summary>
    public class SeasonTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the season.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}
