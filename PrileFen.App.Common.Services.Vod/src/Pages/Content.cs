/*
 * Wraps a LazyList of content items together with an optional factory for the filter.
 */
using System;

namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class Content
    {
        internal Func<ContentFilter> FilterProvider { get; set; }

        public bool SupportsFilter { get; internal set; }

        public LazyList<IContentItem> ContentItems { get; internal set; }

        public ContentFilter GetFilter()
        {
            // Returns null when no provider is set; otherwise it runs the provider on each call.
            return FilterProvider?.Invoke();
        }
    }
}
