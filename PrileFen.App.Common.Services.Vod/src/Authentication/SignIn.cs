using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information for signing in a user.
    /// </summary>
    public class SignIn
    {
        /// <summary>
        /// Gets the browserless sign in options.
        /// </summary>
        /// <value>
        /// The browserless sign in options.
        /// </value>
        public IEnumerable<BrowserlessSignIn> Browserless { get; internal set; }

        /// <summary>
        /// Gets the browser based sign in options.
        /// </summary>
        /// <value>
        /// The browser based sign in options.
        /// </value>
        public IEnumerable<BrowserBasedSignIn> BrowserBased { get; internal set; }

        /// <summary>
        /// Gets the device authorization sign in options.
        /// </summary>
        /// <value>
        /// The device authorization sign in options.
        /// </value>
        public DeviceAuthorizationSignIn DeviceAuthorization { get; internal set; }
    }
}
