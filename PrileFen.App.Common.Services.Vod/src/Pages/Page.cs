/*
 * A page with an id, a title, a highlight color and a LazyList of page parts.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
	public class Page
	{
		public string Id { get; internal set; }
		public string Title { get; internal set; }
		public Color HighlightColor { get; internal set; }
		public LazyList<PagePart> Parts { get; internal set; }
	}
}
