/*
 * Holds the minimum and maximum of an age recommendation as integers.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class AgeRecommendationRange
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
    }
}
