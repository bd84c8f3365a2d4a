/*
 * Minimum and Maximum bounds of the age ratings; Facets holds one of these.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class AgeRatingRange
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
    }
}
