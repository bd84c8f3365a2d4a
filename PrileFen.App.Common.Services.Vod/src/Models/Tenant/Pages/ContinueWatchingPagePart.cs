/*
 * Page part of kind ContinueWatching, with no settings of its own.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    class ContinueWatchingPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.ContinueWatching;
    }
}
