using System;
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Geography;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Describes a user profile.
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets or sets a value whether the user can change the user profile name.
        /// </summary>
        public bool? CanChangeName { get; set; }

        /// <summary>
        /// Gets the available countries.
        /// </summary>
        /// <value>
        /// The available countries.
        /// </value>
        public IEnumerable<Country> AvailableCountries { get; internal set; }

        /// <summary>
        /// Gets the country.
        /// </summary>
        /// <value>
        /// The country.
        /// </value>
        public Country Country { get; internal set; }

        /// <summary>
        /// Gets the available correspondence languages.
        /// </summary>
        /// <value>
        /// The available correspondence languages.
        /// </value>
        public IEnumerable<CorrespondenceLanguage> AvailableCorrespondenceLanguages { get; internal set; }

        /// <summary>
        /// Gets the correspondence language.
        /// </summary>
        /// <value>
        /// The correspondence language.
        /// </value>
        public CorrespondenceLanguage CorrespondenceLanguage { get; internal set; }

        /// <summary>
        /// Gets the birth date.
        /// </summary>
        /// <value>
        /// The birth date.
        /// </value>
        public DateTime? BirthDate { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the pin can be changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the pin can be changed; otherwise, <c>false</c>.
        /// </value>
        public bool? CanChangePin { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the pin is set.
        /// </summary>
        /// <value>
        /// <c>true</c> if the pin is set; otherwise, <c>false</c>.
        /// </value>
        public bool? IsPinSet { get; internal set; }

        /// <summary>
        /// Gets or sets the maximum pin starting age in years.
        /// </summary>
        /// <value>The maximum pin starting age in years.</value>
        public int? MaximumPinStartingAge { get; set; }

        /// <summary>
        /// Gets the pin starting age in years.
        /// </summary>
        /// <value>
        /// The pin starting age in years.
        /// </value>
        public int? PinStartingAge { get; set; }


        /// <summary>
        /// Gets a value indicating whether reauthentication is required.
        /// </summary>
        /// <value>
        /// <c>true</c> if reauthentication is required; otherwise, <c>false</c>.
        /// </value>
        public bool IsReauthenticationRequired { get; internal set; }

        /// <summary>
        /// Gets or sets a value whether device authorization is supported.
        /// </summary>
        public bool IsDeviceAuthorizationSupported { get; set; }

        /// <summary>
        /// Gets the account.
        /// </summary>
        /// <value>
        /// The account.
        /// </value>
        public Account Account { get; internal set; }
    }
}
