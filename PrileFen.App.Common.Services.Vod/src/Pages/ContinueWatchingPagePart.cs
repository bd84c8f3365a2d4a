/*
 * A page part that carries only a LazyList of content items.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class ContinueWatchingPagePart : PagePart
    {
        public LazyList<IContentItem> ContentItems { get; internal set; }
    }
}
