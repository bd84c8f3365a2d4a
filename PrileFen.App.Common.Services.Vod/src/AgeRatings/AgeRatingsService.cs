/*
 * Converts a tenant age rating model into the public AgeRating type.
 */
using System.Linq;
using PrileFen.App.Common.Services.Vod.Models.Tenant.AgeRatings;

namespace PrileFen.App.Common.Services.Vod.AgeRatings
{
    internal class AgeRatingsService
    {
        public AgeRating GetAgeRating(Models.Tenant.AgeRatings.AgeRating ageRating)
        {
            // A null or empty warning list gives null rather than an empty string, and the
            // warnings ["violence", "language"] become "violence, language".
            return new AgeRating
            {
                Name = ageRating.Name,
                ContentWarnings = ageRating.ContentWarnings == null || !ageRating.ContentWarnings.Any()
                    ? null
                    : string.Join(", ", ageRating.ContentWarnings)
            };
        }
    }
}
