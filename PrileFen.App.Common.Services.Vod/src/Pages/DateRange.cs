/*
 * A titled span of years that ContentFilter offers as a date option.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class DateRange
    {
        public int StartYear { get; set; }
        public int EndYear { get; set; }
        public string Title { get; set; }
    }
}
