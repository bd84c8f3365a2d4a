using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes imprint information.
    /// </summary>
    public class Imprint
    {
        /// <summary>
        /// Gets the postal or visit address.
        /// </summary>
        public string Address { get; internal set; }

        /// <summary>
        /// Gets the general email address.
        /// </summary>
        public string EmailAddress { get; internal set; }

        /// <summary>
        /// Gets the website.
        /// </summary>
        public string Website { get; internal set; }

        /// <summary>
        /// Gets some additional information.
        /// </summary>
        public string AdditionalInformation { get; internal set; }

        /// <summary>
        /// Gets the support email address(es).
        /// </summary>
        public IEnumerable<string> SupportEmailAddresses { get; internal set; }

        /// <summary>
        /// Get the editor email address.
        /// </summary>
        public string EditorEmailAddress { get; internal set; }

        /// <summary>
        /// Gets the press contact email address.
        /// </summary>
        public string PressEmailAddress { get; internal set; }

        /// <summary>
        /// Gets the licensing contact email address.
        /// </summary>
        public string LicensingEmailAddress { get; internal set; }

        /// <summary>
        /// Gets the legal information.
        /// </summary>
        public string LegalInformation { get; internal set; }

        /// <summary>
        /// Gets the disclaimer.
        /// </summary>
        public string Disclaimer { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether or not an TMDB attribution shall be shown.
        /// </summary>
        public bool TmdbAttribution { get; internal set; }
    }
}
