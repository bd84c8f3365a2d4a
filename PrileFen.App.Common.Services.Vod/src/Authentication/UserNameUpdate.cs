using System.ComponentModel.DataAnnotations;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information for the user name update operation.
    /// </summary>
    public class UserNameUpdate
    {
        /// <summary>
        /// Gets or sets the new user name.
        /// </summary>
        /// <value>
        /// The new user name.
        /// </value>
        public string NewUserName { get; set; }

        /// <summary>
        /// Determines whether a provided email address is valid.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns>
        ///   <c>true</c> if the email address is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsEmailAddressValid(string emailAddress)
        {
            // EmailAddressAttribute treats null as valid, so the whitespace check comes first and
            // is what rejects null, empty and blank input before the format is checked.
            return !string.IsNullOrWhiteSpace(emailAddress) && new EmailAddressAttribute().IsValid(emailAddress);
        }
    }
}
