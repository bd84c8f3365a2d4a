/*
 * Holds the minimum and maximum of an age rating as integers.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class AgeRatingRange
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
    }
}
