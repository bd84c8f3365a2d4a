namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a primary navigation item.
    /// </summary>
    /// <remarks>
    /// These types of navigation items are those one is used to interact with on a regular basis. They are usually available at the bottom of the screen
    /// or some other spot that is also easy to reach.
    /// </remarks>
    public class PrimaryNavigationItem
    {
        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets the highlight color.
        /// </summary>
        public Color HighlightColor { get; internal set; }

        /// <summary>
        /// Gets the navigation target.
        /// </summary>
        public Target Target { get; internal set; }
    }
}
