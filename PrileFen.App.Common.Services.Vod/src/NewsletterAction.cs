using System.ComponentModel.DataAnnotations;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes an action to take for a given newsletter.
    /// </summary>
    public class NewsletterAction
    {
        /// <summary>
        /// Gets the email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not the provided email address is valid.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns><code>true</code> when the email address is valid; otherwise <code>false</code>.</returns>
        public static bool IsEmailAddressValid(string emailAddress)
        {
            // Null or blank input is rejected here, because EmailAddressAttribute would accept
            // null as valid.
            if (string.IsNullOrWhiteSpace(emailAddress))
                return false;

            // The check is loose: one '@' with text on both sides is enough.
            return new EmailAddressAttribute().IsValid(emailAddress);
        }
    }
}
