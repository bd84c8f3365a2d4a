namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information about a browser-based sign in.
    /// </summary>
    public class BrowserBasedSignIn
    {
        /// <summary>
        /// Gets the redirect URI.
        /// </summary>
        internal string RedirectUri { get; set; }

        /// <summary>
        /// Gets the provider.
        /// </summary>
        internal string Provider { get; set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Information { get; internal set; }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public string Uri { get; internal set; }
    }
}
