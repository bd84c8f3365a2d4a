namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="PageTarget"/> represents a navigation target that leads to a page.
    /// </summary>
    public class PageTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the page.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}
