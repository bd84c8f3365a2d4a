/*
 * Published state of a watchlist, given by its PublicId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal class PublishingState
    {
        public string PublicId { get; set; }
    }
}
