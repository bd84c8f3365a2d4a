/*
 * Item kinds that can appear in a tenant continue-watching list.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching
{
    enum ContinueWatchingItemKind
    {
        Movie,
        Series
    }
}
