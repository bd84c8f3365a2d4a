/*
 * A titled page part with a LazyList of content items and layout settings. Its description and
 * filter come from optional internal factories, reached through GetDescription and GetFilter.
 */
using System;

namespace PrileFen.App.Common.Services.Vod.Pages
{
	public class ContentPagePart : PagePart
	{
		internal Func<ContentDescription> DescriptionProvider { get; set; }
		internal Func<ContentFilter> FilterProvider { get; set; }

		public string Title { get; internal set; }

		public string Subtitle { get; internal set; }

		public ContentPagePartDirection Direction { get; internal set; }

		public ContentPagePartDisplayMode DisplayMode { get; internal set; }

		public bool SupportsFilter { get; internal set; }

		public bool SupportsDescription { get; internal set; }

		public LazyList<IContentItem> ContentItems { get; internal set; }

		public ContentDescription GetDescription()
		{
			// Returns null when no provider is set. This method does not check the
			// SupportsDescription flag.
			return DescriptionProvider?.Invoke();
		}

		public ContentFilter GetFilter()
		{
			return FilterProvider?.Invoke();
		}
	}
}
