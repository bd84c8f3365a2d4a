namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a secondary navigation item.
    /// </summary>
    /// <remarks>
    /// These types of navigation items may include things like important pages or accessing a user account. They are usually available at the top of the screen
    /// or at some other spot that does not require one to do a big stretch with the thumb.
    /// </remarks>
    public class SecondaryNavigationItem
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
