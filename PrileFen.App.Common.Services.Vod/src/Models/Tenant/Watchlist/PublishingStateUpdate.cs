/*
 * Carries IsPublic, the flag for making a watchlist public or not.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal class PublishingStateUpdate
    {
        public bool IsPublic { get; set; }
    }
}
