/*
 * One age-recommendation facet, given as a Minimum and a Maximum age.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class AgeRecommendationFacet
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
    }
}
