using System.Collections.Generic;
using System.Linq;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A cooperation message describes a specific cooperation with another tenant.
    /// </summary>
    public class Cooperation
    {
        /// <summary>
        /// Gets the title of this cooperation message.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets the content of this cooperation message.
        /// </summary>
        public string Content { get; internal set; }

        /// <summary>
        /// Gets the dark logos.
        /// </summary>
        /// <remarks>
        /// If not <code>null</code> the logos to use for the dark colour scheme can be retrieved from here but can fall back to the <see cref="LightLogos"/>.
        /// </remarks>
        public IEnumerable<SvgImage> DarkLogos { get; internal set; }

        /// <summary>
        /// Gets the light logos.
        /// </summary>
        /// <remarks>
        /// If not <code>null</code> the logos to use for the light colour scheme can be retrieved from here but can fall back to the
        /// <see cref="DarkLogos"/>.
        /// </remarks>
        public IEnumerable<SvgImage> LightLogos { get; internal set; }
    }
}
