namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Describes a local account of a user.
    /// </summary>
    public class LocalAccount
    {
        /// <summary>
        /// Gets the kind of a user name.
        /// </summary>
        /// <value>
        /// The kind of a user name.
        /// </value>
        public UserNameKind UserNameKind { get; internal set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        /// <value>
        /// The user name.
        /// </value>
        public string UserName { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the user name of a local account can be changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user name of a local account can be changed; otherwise, <c>false</c>.
        /// </value>
        public bool CanChangeUserName { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the password of a local account can be changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the password of a local account can be changed; otherwise, <c>false</c>.
        /// </value>
        public bool CanChangePassword { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the user name of a local account is verified.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user name of a local account is verified; otherwise, <c>false</c>.
        /// </value>
        public bool IsUserNameVerified { get; internal set; }
    }
}
