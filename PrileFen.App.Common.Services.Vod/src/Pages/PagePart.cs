/*
 * An empty abstract base that each page part derives from, so Page can hold them all in one list.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public abstract class PagePart
    {
    }
}
