namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information about a browserless sign in.
    /// </summary>
    public class BrowserlessSignIn
    {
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
        /// Gets the kind of user name the provider supports.
        /// </summary>
        /// <value>
        /// The kind of user name the provider supports.
        /// </value>
        public UserNameKind UserNameKind { get; internal set; }

        /// <summary>
        /// Gets the kind of password the provider supports.
        /// </summary>
        /// <value>
        /// The kind of password the provider supports.
        /// </value>
        public PasswordKind PasswordKind { get; internal set; }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Information { get; internal set; }
    }
}
