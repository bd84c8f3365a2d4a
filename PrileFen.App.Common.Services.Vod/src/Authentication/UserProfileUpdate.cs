using PrileFen.App.Common.Services.Vod.Geography;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information for the user profile update operation.
    /// </summary>
    public class UserProfileUpdate
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>
        /// The country.
        /// </value>
        public Country Country { get; set; }

        /// <summary>
        /// Gets or sets the correspondence language.
        /// </summary>
        /// <value>
        /// The correspondence language.
        /// </value>
        public CorrespondenceLanguage CorrespondenceLanguage { get; set; }
    }
}
