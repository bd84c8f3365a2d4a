using System.ComponentModel.DataAnnotations;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes the form that is submitted on the contact page.
    /// </summary>
    public class ContactForm
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not the contact form shall be sent to the tenant group.
        /// </summary>
        public bool SendToTenantGroup { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not the provided email address is valid.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns><code>true</code> when the email address is valid; otherwise <code>false</code>.</returns>
        public static bool IsEmailAddressValid(string emailAddress)
        {
            // Null, empty or whitespace input is rejected explicitly. EmailAddressAttribute treats
            // null as valid, because it leaves required-ness to other attributes.
            if (string.IsNullOrWhiteSpace(emailAddress))
                return false;

            // EmailAddressAttribute only checks for a single '@' that is not first or last.
            // Addresses such as "a@b" pass.
            return new EmailAddressAttribute().IsValid(emailAddress);
        }
    }
}
