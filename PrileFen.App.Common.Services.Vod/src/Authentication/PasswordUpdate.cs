namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information for the password update operation.
    /// </summary>
    public class PasswordUpdate
    {
        /// <summary>
        /// Gets or sets the old password.
        /// </summary>
        /// <value>
        /// The old password.
        /// </value>
        public string OldPassword { get; set; }

        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>
        /// The new password.
        /// </value>
        public string NewPassword { get; set; }
    }
}
