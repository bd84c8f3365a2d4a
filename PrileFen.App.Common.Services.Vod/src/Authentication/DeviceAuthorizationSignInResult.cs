using System;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information about the execution of a device authorization sign in.
    /// </summary>
    public class DeviceAuthorizationSignInResult
    {
        /// <summary>
        /// Gets the user code.
        /// </summary>
        public string UserCode { get; internal set; }

        /// <summary>
        /// Gets the duration after which the user code becomes invalid.
        /// </summary>
        public TimeSpan ExpiresIn { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the device authorization was successful.
        /// </summary>
        /// <value>
        /// <c>true</c> if the device authorization was successful; otherwise, <c>false</c>.
        /// </value>
        public bool Success { get; internal set; }
    }
}
