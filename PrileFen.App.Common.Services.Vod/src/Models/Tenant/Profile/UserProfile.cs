/*
 * User profile holding the current name, country and correspondence language next to the choices
 * available, plus birth date, PIN settings, device flags and the account; UserProfileUpdate
 * carries the editable fields.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    using System;
    using System.Collections.Generic;

    using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;

    class UserProfile
    {
        public string Name { get; set; }

        public bool? CanChangeName { get; set; }

        /// <summary>
        /// Available countries and language codes sit beside the current selection of each.
        /// </summary>
        public IEnumerable<Country> AvailableCountries { get; set; }

        public Country Country { get; set; }

        public IEnumerable<string> AvailableCorrespondenceLanguageIsoCodes { get; set; }

        public string CorrespondenceLanguageIsoCode { get; set; }

        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// The PIN flags and ages are nullable; no range is enforced on the ages here.
        /// </summary>
        public bool? CanChangePin { get; set; }

        public bool? IsPinSet { get; set; }

        public int? MaximumPinStartingAge { get; set; }

        public int? PinStartingAge { get; set; }

        /// <summary>
        /// These flags are non-nullable, so they default to false when absent.
        /// </summary>
        public bool IsReauthenticationRequired { get; set; }

        public bool IsDeviceAuthorizationSupported { get; set; }

        public Account Account { get; set; }
    }

    /// <summary>
    /// Editable subset of the profile: the name, the country by id, and the correspondence language
    /// code.
    /// </summary>
    class UserProfileUpdate
    {
        public string Name { get; set; }

        public string CountryId { get; set; }

        public string CorrespondenceLanguageIsoCode { get; set; }
    }
}
