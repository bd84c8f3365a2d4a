/*
 * Pairs a Title with a Url; Movie and Series each hold a list of these.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class FurtherLink
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
