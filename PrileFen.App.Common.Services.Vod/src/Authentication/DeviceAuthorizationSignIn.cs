using System;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information about a device authorization sign in.
    /// </summary>
    public class DeviceAuthorizationSignIn
    {
        /// <summary>
        /// Gets the device code.
        /// </summary>
        internal string DeviceCode { get; set; }

        /// <summary>
        /// Gets the user code.
        /// </summary>
        internal string UserCode { get; set; }

        /// <summary>
        /// Gets the verification domain and path.
        /// </summary>
        /// <value>The verification domain and path.</value>
        public string VerificationDomainAndPath { get; internal set; }

        /// <summary>
        /// Gets the expiration date.
        /// </summary>
        internal DateTime ExpirationDateTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Gets the date time of the last request.
        /// </summary>
        internal DateTime LastRequestDateTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Gets the interval between two requests.
        /// </summary>
        internal TimeSpan Interval { get; set; } = TimeSpan.Zero;
    }
}
