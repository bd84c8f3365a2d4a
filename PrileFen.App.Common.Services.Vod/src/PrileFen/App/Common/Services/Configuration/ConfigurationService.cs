/*
 * Reads typed configuration values from the flattened embedded configuration. Values under the
 * name held in the Environment variable override the base ones. Each property reads on every
 * access, so the Authentication and Events objects are rebuilt per call, and CurrentLanguage
 * matches the UI culture against the configured language list.
 */
using PrileFen.App.Common.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PrileFen.App.Common.Services.Configuration
{
    public class ConfigurationService
    {
        private readonly JsonResourceLoader jsonResourceLoader;

        private readonly string environmentName;

        public ConfigurationService(IEnumerable<JsonConfiguration> configurations)
        {
            jsonResourceLoader = new JsonResourceLoader(configurations);

            // Read once; changing the variable later has no effect on this instance.
            environmentName = Environment.GetEnvironmentVariable("Environment");
        }

        /// <summary>
        /// With Environment set to "Staging", key "TenantId" is looked up first as
        /// "Staging:TenantId", then as "TenantId"; a blank variable skips the override.
        /// </summary>
        private T Get<T>(string key)
        {
            if (!string.IsNullOrWhiteSpace(environmentName) && jsonResourceLoader.Has($"{environmentName}:{key}"))
            {
                return jsonResourceLoader.Get<T>($"{environmentName}:{key}");
            }

            return jsonResourceLoader.Get<T>(key);
        }

        public string TenantId => Get<string>("TenantId");

        public string TenantGroupId => Get<string>("TenantGroupId");

        /// <summary>
        /// Requires the Languages value; entries are split on commas without trimming, so "EN,DE"
        /// yields "EN" and "DE".
        /// </summary>
        public IEnumerable<string> Languages => Get<string>("Languages").Split(',').ToList();

        public string TenantApiUri => Get<string>("TenantApiUri");

        public string TenantGroupApiUri => Get<string>("TenantGroupApiUri");

        public string DefaultHighlightColor => Get<string>("DefaultHighlightColor");

        /// <summary>
        /// Seconds in the configuration become TimeSpans; a missing number reads as 0 and yields
        /// TimeSpan.Zero.
        /// </summary>
        public Authentication Authentication => new Authentication
        {
            ExternalSignInUri = Get<string>("Authentication:ExternalSignInUri"),
            LocalSignInUri = Get<string>("Authentication:LocalSignInUri"),
            DeviceAuthorizationUri = Get<string>("Authentication:DeviceAuthorizationUri"),
            DeviceVerificationUri = Get<string>("Authentication:DeviceVerificationUri"),
            DeviceVerificationWebClientPath = Get<string>("Authentication:DeviceVerificationWebClientPath"),

            ClientId = Get<string>("Authentication:ClientId"),
            ClientSecret = Get<string>("Authentication:ClientSecret"),
            ApiResourceName = Get<string>("Authentication:ApiResourceName"),

            RefreshTimeSpan = TimeSpan.FromSeconds(Get<int>("Authentication:RefreshTimeSpan")),
            RefreshTokenLifeTime = TimeSpan.FromSeconds(Get<int>("Authentication:RefreshTokenLifeTime"))
        };

        /// <summary>
        /// New instance per read; both values are stored as whole seconds.
        /// </summary>
        public Events Events => new Events
        {
            RefreshTimeSpan = TimeSpan.FromSeconds(Get<int>("Events:RefreshTimeSpan")),
            ActiveTimeSpan = TimeSpan.FromSeconds(Get<int>("Events:ActiveTimeSpan"))
        };

        public string CurrentLanguage
        {
            get
            {
                // A German UI culture gives "DE". The match is case-sensitive, so list entries
                // must be upper case, and an unmatched culture falls back to the first listed
                // language.
                var currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant();
                if (Languages.Contains(currentLanguage))
                {
                    return currentLanguage;
                }

                return Languages.First();
            }
        }
    }

    /// <summary>
    /// Sign-in and device-authorization settings, filled by ConfigurationService.Authentication.
    /// </summary>
    public class Authentication
    {
        internal Authentication()
        {
        }

        public string ExternalSignInUri { get; internal set; }

        public string LocalSignInUri { get; internal set; }

        public string DeviceAuthorizationUri { get; internal set; }

        public string DeviceVerificationUri { get; internal set; }

        public string DeviceVerificationWebClientPath { get; internal set; }

        public string ClientId { get; internal set; }

        public string ClientSecret { get; internal set; }

        public string ApiResourceName { get; internal set; }

        public TimeSpan RefreshTimeSpan { get; internal set; }

        public TimeSpan RefreshTokenLifeTime { get; internal set; }
    }

    /// <summary>
    /// Timing values for events, filled by ConfigurationService.Events.
    /// </summary>
    public class Events
    {
        internal Events()
        {
        }

        public TimeSpan RefreshTimeSpan { get; internal set; }

        public TimeSpan ActiveTimeSpan { get; internal set; }
    }
}
