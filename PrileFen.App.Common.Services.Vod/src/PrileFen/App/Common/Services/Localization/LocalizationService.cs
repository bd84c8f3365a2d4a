/*
 * Turns keys, numbers, dates and enum values into text in the language chosen at construction. The
 * current language from the configuration is lowercased once and used both as the path prefix for
 * language-specific strings and as the culture for number and date formatting. Get falls back to
 * the unprefixed key, and most other methods build a key under Services:Vod and fill placeholders
 * in the returned template.
 */
using PrileFen.App.Common.Resources;
using PrileFen.App.Common.Services.Configuration;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Search;
using PrileFen.App.Common.Services.Vod.Videos;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PrileFen.App.Common.Services.Localization
{
    public class LocalizationService
    {
        private readonly JsonResourceLoader jsonResourceLoader;

        private readonly string currentLanguage;

        public LocalizationService(IEnumerable<JsonLocalization> localizations, ConfigurationService configurationService)
        {
            jsonResourceLoader = new JsonResourceLoader(localizations);

            // Fixed for this instance's lifetime; e.g. "DE" becomes "de", used for the "de:"
            // prefix and CultureInfo("de").
            currentLanguage = configurationService.CurrentLanguage.ToLowerInvariant();
        }

        /// <summary>
        /// Tries "de:Some:Key" before "Some:Key"; a key missing in both returns null.
        /// </summary>
        public string Get(string key)
        {
            if (jsonResourceLoader.Has($"{currentLanguage}:{key}"))
            {
                return jsonResourceLoader.Get<string>($"{currentLanguage}:{key}");
            }

            return jsonResourceLoader.Get<string>(key);
        }

        public string GetDate(DateTime dateTime) =>
            dateTime.ToString("d", new CultureInfo(currentLanguage));

        /// <summary>
        /// At or over one hour, 1h 5m 3s gives "1:05:03"; below one hour, 75 seconds gives "1:15".
        /// </summary>
        public string GetTime(TimeSpan timeSpan) =>
            timeSpan.ToString(timeSpan.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss", new CultureInfo(currentLanguage));

        /// <summary>
        /// Rounds up: 90.2 seconds gives "91" with the seconds label, and 150 seconds gives "3"
        /// with the minutes label.
        /// </summary>
        public string GetEstimatedRuntime(TimeSpan runtime)
        {
            if (runtime.TotalSeconds < 120)
                return $"{Math.Ceiling(runtime.TotalSeconds)} {Get("Services:Vod:Runtime:Seconds")}";
            return $"{Math.Ceiling(runtime.TotalMinutes)} {Get("Services:Vod:Runtime:Minutes")}";
        }

        /// <summary>
        /// Rounds up within bands: 90.5 minutes gives 91 minutes, 30 hours gives 30 hours, and 50
        /// hours gives 3 days.
        /// </summary>
        public string GetTimeSpan(TimeSpan timeSpan)
        {
            if (timeSpan.TotalHours < 2)
                return $"{(int)Math.Ceiling(timeSpan.TotalMinutes)} {Get("Services:Vod:TimeSpan:Minutes")}";
            if (timeSpan.TotalDays < 2)
                return $"{(int)Math.Ceiling(timeSpan.TotalHours)} {Get("Services:Vod:TimeSpan:Hours")}";
            return $"{(int)Math.Ceiling(timeSpan.TotalDays)} {Get("Services:Vod:TimeSpan:Days")}";
        }

        /// <summary>
        /// Only 1 takes the singular text; 0 and any other age fill {Age} in the plural template.
        /// </summary>
        public string GetStartingAge(int age)
        {
            if (age == 1)
            {
                return Get("Services:Vod:StartingAge:Singular");
            }

            return Get("Services:Vod:StartingAge:Plural").Replace("{Age}", age.ToString());
        }

        public string GetAge(int age)
        {
            if (age == 1)
            {
                return Get("Services:Vod:Age:Singular");
            }

            return Get("Services:Vod:Age:Plural").Replace("{Age}", age.ToString());
        }

        /// <summary>
        /// Same singular and plural rule, with {SelectionCount} filled.
        /// </summary>
        public string GetSelectionCount(int count)
        {
            if (count == 1)
            {
                return Get("Services:Vod:SelectionCount:Singular");
            }

            return Get("Services:Vod:SelectionCount:Plural").Replace("{SelectionCount}", count.ToString());
        }

        /// <summary>
        /// Fills {Minimum} and {Maximum} in a single template.
        /// </summary>
        public string GetAgeRecommendationRange(AgeRecommendationRange ageRecommendation) => Get("Services:Vod:AgeRecommendationRange")
            .Replace("{Minimum}", ageRecommendation.Minimum.ToString())
            .Replace("{Maximum}", ageRecommendation.Maximum.ToString());

        /// <summary>
        /// Without a gender the Neutral branch is used; otherwise the gender and kind names, as the
        /// enums declare them, form the key.
        /// </summary>
        public string GetParticipantKind(ParticipantKind participantKind, Gender? gender)
        {
            if (!gender.HasValue)
            {
                return Get($"Services:Vod:ParticipantKind:Neutral:{participantKind}");
            }

            return Get($"Services:Vod:ParticipantKind:{gender.Value}:{participantKind}");
        }

        public string GetUserNameKind(UserNameKind userNameKind) =>
            Get($"Services:Vod:UserNameKind:{userNameKind}");

        public string GetPasswordKind(PasswordKind passwordKind) =>
            Get($"Services:Vod:PasswordKind:{passwordKind}");

        public string GetResolution(Resolution resolution) => Get($"Services:Vod:Resolution:{resolution}");

        /// <summary>
        /// Precision 2 builds "0.##": 3.14159 gives "3.14" and 3.0 gives "3", with the culture's
        /// decimal separator.
        /// </summary>
        public string GetDouble(double value, int precision) =>
            value.ToString("0." + string.Join(string.Empty, Enumerable.Range(0, precision).Select(_ => "#")), new CultureInfo(currentLanguage));

        /// <summary>
        /// Group separators follow the culture, e.g. 1234567 as "1,234,567" in English.
        /// </summary>
        public string GetInteger(int value) =>
            value.ToString("N0", new CultureInfo(currentLanguage));

        /// <summary>
        /// Converts to local time; exactly midnight is treated as date-only and shows the short
        /// date, and any other time shows the short date and time.
        /// </summary>
        public string GetLocalDateAndTime(DateTime dateTime)
        {
            var localTime = dateTime.ToLocalTime();
            if (localTime.Hour == 0 && localTime.Minute == 0 && localTime.Second == 0)
            {
                return localTime.ToString("d", new CultureInfo(currentLanguage));
            }

            return localTime.ToString("g", new CultureInfo(currentLanguage));
        }

        /// <summary>
        /// With a non-blank More text, all labels are comma-joined and More is appended. Otherwise
        /// two labels become "A &lt;And&gt; B" using the And text, one label is returned alone, and
        /// none gives null.
        /// </summary>
        public string GetSearchPlaceholder(IEnumerable<ContentKind> content)
        {
            var placeholders = new List<string>();

            if (content.Contains(ContentKind.Movies))
            {
                placeholders.Add(Get("Services:Vod:SearchResultsKind:Movies"));
            }

            if (content.Contains(ContentKind.Series))
            {
                placeholders.Add(Get("Services:Vod:SearchResultsKind:Series"));
            }

            if (!string.IsNullOrWhiteSpace(Get("Services:Vod:SearchPlaceholder:More")))
            {
                return string.Join(", ", placeholders) + " " + Get("Services:Vod:SearchPlaceholder:More");
            }
            if (placeholders.Count > 1)
            {
                return string.Join(", ", placeholders.Take(placeholders.Count - 1).ToList()) + " " + Get("Services:Vod:SearchPlaceholder:And") + " " + placeholders.Last();
            }

            return placeholders.FirstOrDefault();
        }

        public string GetSearchResultsKind(SearchResultsKind searchResultsKind) =>
            Get($"Services:Vod:SearchResultsKind:{searchResultsKind}");

        public string GetContentOrder(ContentOrder contentOrder) =>
            Get($"Services:Vod:ContentOrder:{contentOrder}");

        public string GetContentType(ContentType contentType) =>
            Get($"Services:Vod:ContentType:{contentType}");

        public string CurrentLanguage => currentLanguage;
    }
}
