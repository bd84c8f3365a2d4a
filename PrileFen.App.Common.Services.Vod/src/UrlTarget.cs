namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="UrlTarget"/> represents a navigation target that leads to a URL.
    /// </summary>
    public class UrlTarget : Target
    {
        /// <summary>
        /// Gets the URL.
        /// </summary>
        public string Url { get; internal set; }
    }
}
