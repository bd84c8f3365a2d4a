namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="SeriesTarget"/> represents a navigation target that leads to a series.
    /// </summary>
    public class SeriesTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the series.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}
