/*
 * Date facet spanning the years from StartYear to EndYear as whole years.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class DateFacet
    {
        public int StartYear { get; set; }
        public int EndYear { get; set; }
    }
}
