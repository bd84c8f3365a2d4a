/*
 * Tenant age rating with id, name, a minimum age and a list of content warning strings.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.AgeRatings
{
    using System.Collections.Generic;

    class AgeRating
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int MinimumAge { get; set; }

        public IEnumerable<string> ContentWarnings { get; set; }
    }
}
