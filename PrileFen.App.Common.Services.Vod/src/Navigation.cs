using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes the navigation of a tenant app.
    /// </summary>
    public class Navigation
    {
        /// <summary>
        /// Gets the primary navigation items.
        /// </summary>
        /// <remarks>
        /// These navigation items represent the most important navigation items for a tenant app.
        /// </remarks>
        public IEnumerable<PrimaryNavigationItem> Primary { get; internal set; }

        /// <summary>
        /// Gets the secondary navigation items.
        /// </summary>
        /// <remarks>
        /// The secondary navigation items ideally get made available near the top of the screen.
        /// </remarks>
        public IEnumerable<SecondaryNavigationItem> Secondary { get; internal set; }
    }
}
